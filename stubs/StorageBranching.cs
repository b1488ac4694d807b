// Stand-in for the maker's Stepico.Storage packages: a small store that reads its branches from the JSON
// file named by the configuration key "StorageBranching:DataPath", in place of the storage server.
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Stepico.Storage.Branching.Interfaces;
using Stepico.Storage.DAL.Repository;

namespace Stepico.Storage.DAL.Repository
{
    public interface IBranchRepository
    {
        Task<List<int>> GetActiveBranchIds(CancellationToken cancellationToken);
    }
}

namespace Stepico.Storage.Branching.Interfaces
{
    public interface IStorageLogic
    {
        /// <summary>
        /// Returns the branch's entries from fromVersion on, keyed by entry id, and the branch's current version.
        /// </summary>
        Task<(Dictionary<long, byte[]>, int)> SyncStorageAsync(int branchId, int fromVersion, HashSet<byte> types,
            CancellationToken cancellationToken);
    }
}

namespace Stepico.Storage.Branching.Implementation
{
    public static class StorageBranchingExtensions
    {
        public static IServiceCollection AddStorageBranching(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton(new FileStorage(configuration["StorageBranching:DataPath"]!));
            services.AddSingleton<IStorageLogic>(provider => provider.GetRequiredService<FileStorage>());
            services.AddSingleton<IBranchRepository>(provider => provider.GetRequiredService<FileStorage>());
            return services;
        }
    }

    public class FileStorage : IStorageLogic, IBranchRepository
    {
        private readonly string _dataPath;

        public FileStorage(string dataPath)
        {
            _dataPath = dataPath;
        }

        public async Task<List<int>> GetActiveBranchIds(CancellationToken cancellationToken)
        {
            var branches = await ReadBranchesAsync(cancellationToken);
            return branches.Where(branch => branch.IsActive).Select(branch => branch.Id).ToList();
        }

        public async Task<(Dictionary<long, byte[]>, int)> SyncStorageAsync(int branchId, int fromVersion,
            HashSet<byte> types, CancellationToken cancellationToken)
        {
            var branches = await ReadBranchesAsync(cancellationToken);
            var branch = branches.FirstOrDefault(b => b.Id == branchId)
                         ?? throw new KeyNotFoundException($"Branch {branchId} not found");
            var updated = branch.Entries.Where(entry => entry.Version >= fromVersion)
                .ToDictionary(entry => entry.Id, entry => entry.Data);
            return (updated, branch.Entries.Select(entry => entry.Version).DefaultIfEmpty(0).Max());
        }

        private async Task<List<Branch>> ReadBranchesAsync(CancellationToken cancellationToken)
        {
            await using var stream = File.OpenRead(_dataPath);
            return await JsonSerializer.DeserializeAsync<List<Branch>>(stream, cancellationToken: cancellationToken) ?? new();
        }

        private class Branch
        {
            public int Id { get; set; }
            public bool IsActive { get; set; }
            public List<Entry> Entries { get; set; } = new();
        }

        private class Entry
        {
            public long Id { get; set; }
            public int Version { get; set; }
            public byte[] Data { get; set; } = Array.Empty<byte>();
        }
    }
}
