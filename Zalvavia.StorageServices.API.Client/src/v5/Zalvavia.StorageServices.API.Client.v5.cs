namespace Zalvavia.StorageServices.API.Client.v5
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.3.0.0 (NJsonSchema v11.2.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DiskSpaceInfoDto 
    {
        [Newtonsoft.Json.JsonProperty("freeBytesAvailableToCaller", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ulong FreeBytesAvailableToCaller { get; set; }

        [Newtonsoft.Json.JsonProperty("totalNumberOfUsedBytes", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ulong TotalNumberOfUsedBytes { get; set; }

        [Newtonsoft.Json.JsonProperty("totalNumberOfBytes", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ulong TotalNumberOfBytes { get; set; }

        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings());
        }
        
        public static DiskSpaceInfoDto FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DiskSpaceInfoDto>(data, new Newtonsoft.Json.JsonSerializerSettings());
        }
    }
}

#pragma warning restore  // Enable all warnings
