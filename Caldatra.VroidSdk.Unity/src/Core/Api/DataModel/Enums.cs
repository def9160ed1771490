namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// One license term's value.
    /// </summary>
    public enum EnumLicense
    {
        disallow,
        allow,
        allowWithRevenueCut,
        allowOtherPay,
        allowButNeccessaryVRoidName,
        allowButUnnecessaryVRoidName
    }

    /// <summary>
    /// Age rating of a posted artwork; the app picks it by index.
    /// </summary>
    public enum EnumAgeLimit
    {
    }

    /// <summary>
    /// Personality of an avatar, sent as its integer value.
    /// </summary>
    public enum PersonalityName
    {
        GIRL_1
    }
}
