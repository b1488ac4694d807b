/*
 * Define the records written to the output file: one StorageDataModel per branch, pairing the
 * branch id with a BranchStorageDataModel of version, deleted ids and updated byte payloads. In
 * Json output the JsonProperty names are camel-cased by the writer's resolver, so StorageBranchId
 * appears as storageBranchId.
 */
using System.Runtime.Serialization;
using Stepico.Types.Interfaces;
using Newtonsoft.Json;

namespace PELNOVAN.CLI.SyncStorage.Models;

public class StorageDataModel : IBaseDTO
{
    public StorageDataModel()
    {
    }

    public StorageDataModel(int branchId, BranchStorageDataModel branchStorageDataModel)
    {
        BranchId = branchId;
        BranchStorageData = branchStorageDataModel;
    }

    [DataMember(Order = 0, IsRequired = true)] [JsonProperty(PropertyName = "StorageBranchId")]
    public int BranchId { get; set; }

    [DataMember(Order = 1, IsRequired = true)] [JsonProperty(PropertyName = "BranchStorageData")]
    public BranchStorageDataModel BranchStorageData { get; set; } = new();
}

public class BranchStorageDataModel : IBaseDTO
{
    public BranchStorageDataModel()
    {
    }

    public BranchStorageDataModel(int version, List<long> deleted, Dictionary<long, byte[]> updated)
    {
        Version = version;
        Deleted = deleted;
        Updated = updated;
    }

    [DataMember(Order = 0, IsRequired = true)] [JsonProperty(PropertyName = "Version")]
    public int Version { get; set; }

    [DataMember(Order = 1)] [JsonProperty(PropertyName = "Deleted")]
    public List<long> Deleted { get; set; } = new List<long>();

    /// <summary>
    /// Unlike Deleted, this property has no initializer, so it stays null after the parameterless
    /// constructor until it is set; byte arrays appear in JSON as base64 strings.
    /// </summary>
    [DataMember(Order = 2)] [JsonProperty(PropertyName = "Updated")]
    public Dictionary<long, byte[]> Updated { get; set; }
}
