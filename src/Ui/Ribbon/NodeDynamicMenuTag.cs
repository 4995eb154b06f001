/*
 * Holds one node's id, parent path, name, encryption flag and optional expiration, serialized by
 * Newtonsoft.Json under fixed camel-case keys.
 */
using System;
using Newtonsoft.Json;

namespace MELNORIX.Ui.Ribbon
{
    public class NodeDynamicMenuTag
    {
        [JsonProperty("nodeId")]
        public long NodeId { get; set; }

        [JsonProperty("parentPath")]
        public string ParentPath { get; set; }

        [JsonProperty("nodeName")]
        public string NodeName { get; set; }

        [JsonProperty("nodeIsEncrypted")]
        public bool NodeIsEncrypted { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or absent key leaves it null instead of a default date.
        /// </summary>
        [JsonProperty("expiration")]
        public DateTime? Expiration { get; set; }
    }
}
