/*
 * Holds a model's license terms as public fields filled from the API reply, each of type
 * EnumLicense, and gives each term again through a matching accessor method.
 */
namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// What the model's author allows, one term a member.
    /// </summary>
    public class CharacterLicense
    {
        public EnumLicense avatar_use;
        public EnumLicense violent_expression;
        public EnumLicense sexual_expression;
        public EnumLicense corporate_commercial_use;
        public EnumLicense personal_commercial_use;
        public EnumLicense modification;
        public EnumLicense redistribution;
        public EnumLicense credit;

        /// <summary>
        /// Each What… method returns its field unchanged, with no defaulting or mapping, so setting
        /// a field changes what the matching method reports.
        /// </summary>
        public EnumLicense WhatCanUseAvatar() => avatar_use;
        public EnumLicense WhatCanUseViolence() => violent_expression;
        public EnumLicense WhatCanUseSexuality() => sexual_expression;
        public EnumLicense WhatCanUseCorporateCommercial() => corporate_commercial_use;
        public EnumLicense WhatCanUsePersonalCommercial() => personal_commercial_use;
        public EnumLicense WhatModification() => modification;
        public EnumLicense WhatRedistribution() => redistribution;
        public EnumLicense WhatShowCredit() => credit;
    }
}
