/*
 * Declares three payment groups, Family, Personal and Private, numbered 0 to 2.
 */
namespace PersonalFinance.Entity {
    public enum PaymentGroup {
        Family, Personal, Private
    }
}
