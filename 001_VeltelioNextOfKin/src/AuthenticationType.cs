/*
 * Authentication methods a user can sign in with, each serialized as the short code given in its
 * EnumMember attribute.
 */
using System.Runtime.Serialization;

namespace Veltelio.NextOfKin
{
    public enum AuthenticationType
    {
        [EnumMember(Value = "P")]
        Password,

        [EnumMember(Value = "I")]
        IdPorten,

        [EnumMember(Value = "N")]
        NemId,

        [EnumMember(Value = "TFA")]
        TwoFactorViaSms,

        [EnumMember(Value = "TFA_EMAIL")]
        TwoFactorViaEmail
    }
}
