namespace XBrowserPreview
{
    /// <summary>
    /// Values are bits that repeat per category. The value 2 means GuidelineSummary for a case,
    /// Totals for arrears and VariableBonus for bonuses.
    /// </summary>
    public enum DocType
    {
        MainScreen = 1,
        GuidelineSummary = 2,
        Settings = 4,
        DataDetail = 8,
        FormalReport = 16,
        PrintedOrders = 32,
        ClientFinancialSummary = 64,
        FindingsAndRebuttals = 128,
        IncomeAndExpenses = 256,

        // QBID only has one type
        QBIDData = 1,

		// ej130a
        Summary = 1,
        /// <summary>
        /// Arrears bits. The meaning depends on Category.XArrears being set.
        /// </summary>
        Totals = 2,
        Items = 4,
        EJ130Info = 8,
        XarrearsSettings = 16,

		// Property
        PropertyItems = 1,
        PropertySummary = 2,
        PropertyMarsden = 4,
        PropertyPension = 8,

		// bonuses
		AnnualBonus = 1,
		VariableBonus = 2,
		AnnualIncomeVariation = 4,
		VariableIncomeVariation = 8,

		// Timeshare has just one document right now
		Timeshare = 1,

    }
}
