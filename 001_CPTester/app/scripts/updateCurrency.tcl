# Sourced by every new interpreter: ISO 4217 currency codes, numeric to alphabetic.
array set currencyCode {
	0036 AUD 0124 CAD 0392 JPY 0756 CHF 0826 GBP 0840 USD 0978 EUR
}
