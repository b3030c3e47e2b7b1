/*
 * Bit flags that select preview families; for example, 5 (1|4) selects XCase and XArrears.
 */
namespace XBrowserPreview
{
    public enum Category
    {
        XCase = 1,
        XQBID = 2,
        XArrears = 4,
        XProperty = 8,
        XBonuses = 16,
        XTimeshare = 32,
    }
}
