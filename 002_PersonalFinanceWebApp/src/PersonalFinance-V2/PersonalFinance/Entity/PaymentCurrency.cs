/*
 * Declares three currency codes, CZK, EUR and USD, numbered 0 to 2.
 */
namespace PersonalFinance.Entity {
    public enum PaymentCurrency {
        CZK, EUR, USD
    }
}
