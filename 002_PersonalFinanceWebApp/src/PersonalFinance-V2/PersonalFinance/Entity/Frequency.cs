/*
 * Declares seven frequency values, Once to Yearly, numbered 0 to 6.
 */
namespace PersonalFinance.Entity {
    public enum Frequency {
        Once, Daily, Weekly, Monthly, Quarterly, Biannually, Yearly
    }
}
