namespace IwSdk.Common.Constant
{
    /// <summary>
    /// How a payment action is paid; URL_EC opens the shop's page.
    /// </summary>
    public enum IW_PaymentType
    {
        None,
        URL_EC,
    }
}
