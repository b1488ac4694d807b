/*
 * Builds output file names and writes storage data into a directory, either as indented JSON text
 * or as bytes. Each writer requires the directory to exist and throws DirectoryNotFoundException
 * otherwise; an existing file with the same name is overwritten. The overloads that take a tuple
 * and those that take StorageDataModel records follow the same steps and differ only in what is
 * serialized.
 */
using System.Text;
using Newtonsoft.Json;
using Stepico.ByteParser.DataTypes;
using PELNOVAN.CLI.SyncStorage.Enums;
using PELNOVAN.CLI.SyncStorage.Interfaces;
using PELNOVAN.CLI.SyncStorage.Models;

namespace PELNOVAN.CLI.SyncStorage.Services;

public class FileManager : IFileManager
{
    private static bool DirectoryExist(string path)
    {
        return Directory.Exists(path);
    }

    public string GenerateFileName(FileFormatEnum fileFormat, int? branchId = null)
    {
        // The extension is chosen before the name is built, so an unknown format throws before the
        // clock is read.
        string extension = fileFormat switch
        {
            FileFormatEnum.Bin => ".bin",
            FileFormatEnum.Json => ".json",
            _ => throw new ArgumentException($"Unknown file format {nameof(fileFormat)}")
        };

        // Names carry the local time to the minute with a 24-hour hour, e.g.
        // SyncStorageResult_BranchId=5_at_dd-MM-yyyy-HH-mm.json. Two runs in the same minute
        // produce the same name, and the later run overwrites the file.
        return branchId.HasValue 
            ? $"SyncStorageResult_BranchId={branchId}_at_{DateTime.UtcNow.ToLocalTime():dd-MM-yyyy-HH-mm}{extension}" 
            : $"SyncStorageResult_at_{DateTime.UtcNow.ToLocalTime():dd-MM-yyyy-HH-mm}{extension}";
    }

    public async Task<bool> SaveAsJsonAsync(DirectoryInfo directoryInfo,
        string fileName,
        (Dictionary<long, byte[]> data, int fromVersion) storage,
        CancellationToken cancellationToken)
    {
        // DefaultSettings is process-wide static state, so every later JsonConvert call in the
        // process that relies on the defaults also gets camel-cased, indented output.
        JsonConvert.DefaultSettings = () =>
            new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.Indented
            };
        // A value tuple serializes through its fields, so the JSON holds item1 for the dictionary
        // and item2 for the version rather than the tuple element names.
        var jsonConvertedData = JsonConvert.SerializeObject(storage);

        // In the JSON writers the directory is checked after serializing, unlike in the binary
        // writers, so serialization errors surface first.
        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var filePath = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));
        // CreateText creates or truncates the file and writes UTF-8; disposing the writer flushes
        // the text.
        await using var sw = filePath.CreateText();
        await sw.WriteAsync(new StringBuilder(jsonConvertedData), cancellationToken);
        return true;
    }
    public async Task<bool> SaveAsJsonAsync(DirectoryInfo directoryInfo, string fileName,
        IEnumerable<StorageDataModel> storage, CancellationToken cancellationToken)
    {
        JsonConvert.DefaultSettings = () =>
            new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.Indented
            };
        // ToList makes the output a JSON array with one object per branch; when there are no
        // branches, the file holds an empty array.
        var jsonConvertedData = JsonConvert.SerializeObject(storage.ToList());

        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var filePath = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));
        await using var sw = filePath.CreateText();
        await sw.WriteAsync(new StringBuilder(jsonConvertedData), cancellationToken);
        return true;
    }
    
    public async Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo, 
        string fileName,
        (Dictionary<long, byte[]> data, int fromVersion) storage,
        CancellationToken cancellationToken)
    {
        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var filePath = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));

        var binData = storage.ToBytes();
        // Create truncates any existing file before the bytes are written.
        await using var fs = filePath.Create();
        await fs.WriteAsync(binData, cancellationToken);
        return true;
    }

    public async Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo,
        string fileName,
        IEnumerable<StorageDataModel> storage,
        CancellationToken cancellationToken)
    {
        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var filePath = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));

        var binData = storage.ToList().ToBytes();
        await using var fs = filePath.Create();
        await fs.WriteAsync(binData, cancellationToken);
        return true;
    }
}
