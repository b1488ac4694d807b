using PELNOVAN.CLI.SyncStorage.Models;

namespace PELNOVAN.CLI.SyncStorage.Interfaces;

/// <summary>
/// Reads versioned storage data, either for all branches or for one branch, starting from a given
/// version.
/// </summary>
public interface ISyncStorageService
{
    /// <summary>
    /// Returns all storage data by branch identifier, starting from the specified version.
    /// </summary>
    /// <param name="branchId">The identifier of the branch.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="fromVersion">The version from which to start retrieving data. Defaults to 1.</param>
    /// <returns>A collection of storage data.</returns>
    public Task<List<StorageDataModel>> GetStorageDataByBranchId(int branchId, CancellationToken cancellationToken,
        int fromVersion = 1);

    /// <summary>
    /// Returns all storage data, starting from the specified version.
    /// </summary>
    /// <param name="fromVersion">The version from which to start retrieving data. Defaults to 1.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A collection of storage data.</returns>
    public Task<List<StorageDataModel>> GetStorageData(CancellationToken cancellationToken, int fromVersion = 1);
}
