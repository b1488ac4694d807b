/*
 * Gathers storage data per branch from the storage logic and wraps each result in a
 * StorageDataModel. For each branch, Item2 of the sync result becomes the version and Item1
 * becomes the updated payloads, while Deleted is left as an empty list.
 */
using PELNOVAN.CLI.SyncStorage.Models;
using Stepico.Storage.Branching.Interfaces;
using Stepico.Storage.DAL.Repository;

namespace PELNOVAN.CLI.SyncStorage.Services;

public class SyncStorageService : Interfaces.ISyncStorageService
{
    private readonly IStorageLogic _storageLogic;
    private readonly IBranchRepository _branchRepository;

    public SyncStorageService(IStorageLogic storageLogic, IBranchRepository branchRepository)
    {
        _storageLogic = storageLogic;
        _branchRepository = branchRepository;
    }

    /// <summary>
    /// Returns a one-element list so that callers handle a single branch and all branches the same
    /// way; fromVersion defaults to 1.
    /// </summary>
    public async Task<List<StorageDataModel>> GetStorageDataByBranchId(int branchId, CancellationToken cancellationToken, int fromVersion = 1)
    {
        var result = new List<StorageDataModel>();

        var storageData = await _storageLogic.SyncStorageAsync(branchId, fromVersion, new HashSet<byte>(), cancellationToken);
        result.Add(new StorageDataModel(branchId, new BranchStorageDataModel(storageData.Item2, new(), storageData.Item1)));

        return result;
    }

    public async Task<List<StorageDataModel>> GetStorageData(CancellationToken cancellationToken, int fromVersion = 1)
    {
        var result = new List<StorageDataModel>();

        var activeBranchIds = await GetActiveBranchIdsAsync(cancellationToken);

        // Branches are fetched one after another; an exception for any branch ends the loop, and
        // no partial list is returned. When there are no active branches, the result is an empty
        // list.
        foreach (var branchId in activeBranchIds)
        {
            var storageData = await _storageLogic.SyncStorageAsync(branchId, fromVersion, new HashSet<byte>(), cancellationToken);
            result.Add(new StorageDataModel(branchId, new BranchStorageDataModel(storageData.Item2, new(), storageData.Item1)));
        }

        return result;
    }

    private Task<List<int>> GetActiveBranchIdsAsync(CancellationToken cancellationToken)
        => _branchRepository.GetActiveBranchIds(cancellationToken);
}
