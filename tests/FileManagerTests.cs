/*
 * Checks that FileManager writes the same tuple of entries by id plus a version both as JSON and
 * as binary into a temporary folder. xUnit builds a new instance for each test, so each test gets
 * its own folder, and Dispose deletes that folder with its contents.
 */
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json.Linq;
using PELNOVAN.CLI.SyncStorage.Interfaces;
using PELNOVAN.CLI.SyncStorage.Services;
using Xunit;

namespace PELNOVAN.CLI.SyncStorage.Tests;

public class FileManagerTests : IDisposable
{
    private readonly IFileManager _fileManager = new FileManager();
    private readonly DirectoryInfo _directory = Directory.CreateTempSubdirectory();
    /// <summary>
    /// One entry, id 7 holding bytes 1 and 2, with version 5; this is small enough to check every
    /// field after reading the file back.
    /// </summary>
    private readonly (Dictionary<long, byte[]> data, int fromVersion) _storage = (new() { [7] = [1, 2] }, 5);

    public void Dispose() => _directory.Delete(true);

    [Fact]
    public async Task SavesTupleAsJson()
    {
        Assert.True(await _fileManager.SaveAsJsonAsync(_directory, "tuple.json", _storage, CancellationToken.None));

        // The JSON is read back with Newtonsoft, so the tuple must appear with camel-cased item1
        // and item2 fields, the long key as the string "7", and the byte array as Base64 text.
        var json = JObject.Parse(File.ReadAllText(Path.Combine(_directory.FullName, "tuple.json")));
        Assert.Equal("AQI=", (string)json["item1"]!["7"]!);
        Assert.Equal(5, (int)json["item2"]!);
    }

    [Fact]
    public async Task SavesTupleAsBinary()
    {
        Assert.True(await _fileManager.SaveAsBinAsync(_directory, "tuple.bin", _storage, CancellationToken.None));

        // Decoding with the contractless resolver means the file must be plain MessagePack of the
        // tuple; any other layout throws or mismatches here.
        var (data, fromVersion) = MessagePackSerializer.Deserialize<(Dictionary<long, byte[]>, int)>(
            File.ReadAllBytes(Path.Combine(_directory.FullName, "tuple.bin")), ContractlessStandardResolver.Options);
        Assert.Equal(new byte[] { 1, 2 }, data[7]);
        Assert.Equal(5, fromVersion);
    }
}
