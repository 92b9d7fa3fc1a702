/*
 * Declares two enums marked for data-contract serialization: one lists condition outcomes, the
 * other lists action codes grouped into numeric ranges by kind of action. Each member carries
 * EnumMember, so the serializer writes it by name.
 */
using System;
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Automation {
    [DataContract]
	public enum AutoCond {
        /// <summary>
        /// Zero is the default for an unset field, so an uninitialized condition reads as None.
        /// </summary>
        [EnumMember]None = 0,
        [EnumMember]Continue = 1,
        [EnumMember]DoNextConditional = 2,
        [EnumMember]SkipNext = 3,
        [EnumMember]Break = 4
        
    }

    [DataContract]
    public enum AutoAction {
        [EnumMember]None = 0,
        // Player Action, 1-10
        [EnumMember]StartPlayer = 1,
        [EnumMember]PausePlayer = 2,
        [EnumMember]StopPlayer = 3,
        // Image Action, 11-20
        [EnumMember]SaveImageSource = 11,
        [EnumMember]SaveImageOutput = 12,
        // Video Action, 21-30
        [EnumMember]StartRecordVideoSource = 21,
        [EnumMember]StopRecordVideoSource = 22,
        [EnumMember]StartRecordVideoOutput = 23,
        [EnumMember]StopRecordVideoOutput = 24,
        // Audio Action, 31-40
        [EnumMember]StartRecordAudioSource = 31,
        [EnumMember]StopRecordAudioSource = 32,
        [EnumMember]StartRecordAudioOutput = 33,
        [EnumMember]StopRecordAudioOutput = 34,
        // Log Action
        [EnumMember]WriteResult = 41,
        /// <summary>
        /// Renaming a member changes its serialized form, while its number matters wherever the
        /// value is cast to or stored as an integer.
        /// </summary>
        [EnumMember]WriteLog = 45,
        // Switch Signal
        [EnumMember]SwitchOn = 51,
        [EnumMember]SwitchOff = 52
    }
}
