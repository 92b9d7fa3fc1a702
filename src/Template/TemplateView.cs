/*
 * Data-contract record for a named view template, holding a name, a type string and a
 * string-to-string settings map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Template
{
    [DataContract]
    public class TemplateView
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string Type;

        [DataMember]
        public Dictionary<string, string> Settings;
    }
}
