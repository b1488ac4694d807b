/*
 * Runs the whole tool through Program.Main against a temporary folder that holds a storage JSON
 * file, a secret file pointing at it and an output folder, then checks the single result file or
 * the exit code. The constructor gives each test a fresh folder, and Dispose removes it and clears
 * the secret name. Good runs return 0; bad setup or arguments return 1 and leave no output file.
 */
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json.Linq;
using PELNOVAN.CLI.SyncStorage.Models;
using Xunit;

namespace PELNOVAN.CLI.SyncStorage.Tests;

/// <summary>
/// Runs the tool through Program.Main. The tests share the process-wide AWS_SECRETS_NAME, so they stay in one
/// class and never run in parallel.
/// </summary>
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Branch 1 has entries at versions 1 and 3, branch 2 has one at version 2, and branch 3 is
    /// inactive, so runs over all branches must skip it.
    /// </summary>
    private const string Storage = """
        [
          { "Id": 1, "IsActive": true, "Entries": [ { "Id": 10, "Version": 1, "Data": "AQI=" }, { "Id": 11, "Version": 3, "Data": "Aw==" } ] },
          { "Id": 2, "IsActive": true, "Entries": [ { "Id": 20, "Version": 2, "Data": "BA==" } ] },
          { "Id": 3, "IsActive": false, "Entries": [ { "Id": 30, "Version": 1, "Data": "BQ==" } ] }
        ]
        """;

    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly string _output;

    public ProgramTests()
    {
        _output = Directory.CreateDirectory(Path.Combine(_root, "out")).FullName;
        UseStorage(Storage);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("AWS_SECRETS_NAME", null);
        Directory.Delete(_root, true);
    }

    private void UseStorage(string storage)
    {
        var dataPath = Path.Combine(_root, "storage.json");
        File.WriteAllText(dataPath, storage);
        File.WriteAllText(Path.Combine(_root, "secret.json"),
            new JObject { ["StorageBranching"] = new JObject { ["DataPath"] = dataPath } }.ToString());
        Environment.SetEnvironmentVariable("AWS_SECRETS_NAME", Path.Combine(_root, "secret"));
    }

    /// <summary>
    /// Fails unless the run left exactly one file, and returns that file's path.
    /// </summary>
    private string SingleFile() => Assert.Single(Directory.GetFiles(_output));

    [Fact]
    public async Task SavesOneBranchAsJson()
    {
        Assert.Equal(0, await Program.Main(["-bid", "1", "-f", "Json", "-o", _output]));

        var file = SingleFile();
        Assert.Matches(@"^SyncStorageResult_BranchId=1_at_\d{2}-\d{2}-\d{4}-\d{2}-\d{2}\.json$", Path.GetFileName(file));
        var item = Assert.Single(JArray.Parse(File.ReadAllText(file)));
        Assert.Equal(1, (int)item["storageBranchId"]!);
        // Version 3 is the highest entry version in branch 1, and both entries are listed, so the
        // run asks for entries from a version no higher than 1; JSON names such as storageBranchId
        // differ from the model's BranchId.
        Assert.Equal(3, (int)item["branchStorageData"]!["version"]!);
        Assert.Empty(item["branchStorageData"]!["deleted"]!);
        Assert.Equal("""{"10":"AQI=","11":"Aw=="}""",
            item["branchStorageData"]!["updated"]!.ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public async Task SavesActiveBranchesOnly_AndAnEmptyListWhenNoneIsActive()
    {
        // "-bid -1" here and "-bid 0" below both select every active branch; with no -f the result
        // is JSON, and the file name has no BranchId part.
        Assert.Equal(0, await Program.Main(["-bid", "-1", "-o", _output]));

        var file = SingleFile();
        Assert.StartsWith("SyncStorageResult_at_", Path.GetFileName(file));
        Assert.Equal([1, 2], JArray.Parse(File.ReadAllText(file)).Select(item => (int)item["storageBranchId"]!));

        // Deleting the first result lets SingleFile see only the second run's output.
        File.Delete(file);
        UseStorage("""[ { "Id": 3, "IsActive": false, "Entries": [] } ]""");
        Assert.Equal(0, await Program.Main(["-bid", "0", "-o", _output]));
        Assert.Empty(JArray.Parse(File.ReadAllText(SingleFile())));
    }

    [Fact]
    public async Task SavesOneBranchAsBinary()
    {
        Assert.Equal(0, await Program.Main(["-bid", "2", "-f", "Bin", "-o", _output]));

        var file = SingleFile();
        Assert.EndsWith(".bin", file);
        // Entry 20's Base64 data from Storage must come back as raw bytes.
        var item = Assert.Single(MessagePackSerializer.Deserialize<List<StorageDataModel>>(File.ReadAllBytes(file),
            ContractlessStandardResolver.Options));
        Assert.Equal(2, item.BranchId);
        Assert.Equal(2, item.BranchStorageData.Version);
        Assert.Empty(item.BranchStorageData.Deleted);
        Assert.Equal(new byte[] { 4 }, Assert.Single(item.BranchStorageData.Updated, pair => pair.Key == 20).Value);
    }

    [Fact]
    public async Task StopsWithoutSecretName()
    {
        Environment.SetEnvironmentVariable("AWS_SECRETS_NAME", null);

        Assert.Equal(1, await Program.Main(["-bid", "1", "-o", _output]));
        Assert.Empty(Directory.GetFiles(_output));
    }

    [Fact]
    public async Task RefusesUnknownFormat()
    {
        Assert.Equal(1, await Program.Main(["-bid", "1", "-f", "Xml", "-o", _output]));
        Assert.Empty(Directory.GetFiles(_output));
    }

    [Fact]
    public async Task FailsOnMissingOutputFolder()
    {
        var missing = Path.Combine(_root, "missing");

        Assert.Equal(1, await Program.Main(["-bid", "1", "-o", missing]));
        // A missing output folder is not created by the tool.
        Assert.False(Directory.Exists(missing));
    }
}
