/*
 * Declares two values, Male and Female, numbered 0 and 1.
 */
namespace PersonalFinance.Entity {
    public enum Sex {
        Male, Female
    }
}
