/*
 * Declares how storage data is named and written to a directory, as JSON or binary. Each format
 * has two overloads, one taking long-keyed byte arrays with a starting version and one taking
 * storage models. Every save reports a bool result.
 */
using PELNOVAN.CLI.SyncStorage.Enums;
using PELNOVAN.CLI.SyncStorage.Models;

namespace PELNOVAN.CLI.SyncStorage.Interfaces;

public interface IFileManager
{
    /// <summary>
    /// The branch identifier may be omitted, in which case null is passed.
    /// </summary>
    string GenerateFileName(FileFormatEnum fileFormat, int? branchId = null);
    
    Task<bool> SaveAsJsonAsync(DirectoryInfo directoryInfo, string fileName,
        (Dictionary<long, byte[]> data, int fromVersion) storage, CancellationToken cancellationToken);

    Task<bool> SaveAsJsonAsync(DirectoryInfo directoryInfo, string fileName,
        IEnumerable<StorageDataModel> storage, CancellationToken cancellationToken);

    Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo, string fileName,
        (Dictionary<long, byte[]> data, int fromVersion) storage, CancellationToken cancellationToken);

    Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo, string fileName, IEnumerable<StorageDataModel> storage,
        CancellationToken cancellationToken);
}
