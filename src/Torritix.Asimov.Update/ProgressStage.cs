/*
 * Lists the stages an update run reports, serialized as a data contract so each stage travels as
 * its string value.
 */
using System.Runtime.Serialization;

namespace Torritix.Asimov.Update
{
    [DataContract( Name = "ProgressStage" )]
    public enum ProgressStage
    {
        /// <summary>
        /// Serialization uses these Value strings rather than the implicit numbers, so a member may
        /// be renamed only if its Value stays.
        /// </summary>
        [EnumMember( Value = "NotStarted" )]
        NotStarted,
        [EnumMember( Value = "CheckingUpdatingComponents" )]
        CheckingUpdatingComponents,
        [EnumMember( Value = "Scanning" )]
        Scanning,
        [EnumMember( Value = "CheckingForUpdates" )]
        CheckingForUpdates,
        [EnumMember( Value = "Downloading" )]
        Downloading,
        [EnumMember(Value = "ExtractingAdrCab")]
        ExtractingAdrCab,
        [EnumMember(Value = "ValidatingAdrCab")]
        ValidatingAdrCab,
        [EnumMember( Value = "CreatingSystemRestore" )]
        CreatingSystemRestore,
        [EnumMember( Value = "Applying" )]
        Applying
    }
}
