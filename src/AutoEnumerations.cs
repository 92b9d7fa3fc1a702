/*
 * Data-contract enumerations: Editions ranks tiers from Free (0) to Cloud (6), and Act names
 * automation actions.
 */
using System.Runtime.Serialization;

namespace DorbeVan.Manager
{
    [DataContract]
    public enum Editions
    {
        [EnumMember]
        Free,
        [EnumMember]
        Bronze,
        [EnumMember]
        Silver,
        [EnumMember]
        Gold,
        [EnumMember]
        Platinum,
        [EnumMember]
        Enterprise,
        [EnumMember]
        Cloud,
    }
}

namespace DorbeVan.Manager.Automation
{
    [DataContract]
    public enum Act
    {
        [EnumMember]
        None,

        [EnumMember]
        ScheduleLimit,

        /// <summary>
        /// From here values are explicit and grouped in tens: 21–22 record, 31–32 save images,
        /// 41–42 write; None is 0 and ScheduleLimit 1.
        /// </summary>
        [EnumMember]
        RecordSource = 21,

        [EnumMember]
        RecordOutput = 22,

        [EnumMember]
        SaveImageSource = 31,

        [EnumMember]
        SaveImageOutput = 32,

        [EnumMember]
        WriteResult = 41,

        [EnumMember]
        WriteLog = 42,
    }
}
