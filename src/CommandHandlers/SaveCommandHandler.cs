/*
 * Runs the save command: prints a banner and the bound option values, fetches storage data for one
 * branch or for every active branch, writes it to a file in the chosen format, and returns exit
 * code 0 when the file is written and 1 otherwise. The host fills BranchId, Format and Output from
 * the parsed options before InvokeAsync runs. SaveAsync then picks the file name and data source
 * from BranchId, and StoreIntoFileAsync picks the writer from Format.
 */
using System.CommandLine.Invocation;
using PELNOVAN.CLI.SyncStorage.Models;
using Spectre.Console;
using PELNOVAN.CLI.SyncStorage.Enums;
using PELNOVAN.CLI.SyncStorage.Interfaces;

namespace PELNOVAN.CLI.SyncStorage.CommandHandlers;

public class SaveCommandHandler : ICommandHandler
{
    private readonly IFileManager _fileManager;
    private readonly ISyncStorageService _syncStorageService;

    public int BranchId { get; set; }
    public FileFormatEnum Format { get; set; }
    public string Output { get; set; }

    public SaveCommandHandler(IFileManager fileManager, ISyncStorageService syncStorageService)
    {
        _fileManager = fileManager;
        _syncStorageService = syncStorageService;
    }

    public int Invoke(InvocationContext context)
    {
        // Blocks on the async path; GetResult rethrows the original exception instead of wrapping
        // it in an AggregateException.
        return InvokeAsync(context).GetAwaiter().GetResult();
    }

    public async Task<int> InvokeAsync(InvocationContext context)
    {
        var tokenSource = new CancellationTokenSource();

        AnsiConsole.Write(
            new FigletText("PELNOVAN save storage result:")
                .Centered()
                .Color(Color.Aqua));

        AnsiConsole.WriteLine(context.ParseResult.ToString());
        AnsiConsole.Write(new Text($"BranchId = {BranchId}", new Style(foreground: Color.Yellow)));
        AnsiConsole.WriteLine();
        AnsiConsole.Write(new Text($"FileFormat = {Format}", new Style(foreground: Color.Yellow)));
        AnsiConsole.WriteLine();
        AnsiConsole.Write(new Text("OutputPath = " + Output, new Style(foreground: Color.Yellow)));
        AnsiConsole.WriteLine();
        // Output is treated as a directory, not a file; a relative path resolves against the
        // current directory.
        var di = new DirectoryInfo(Output);
        
        var result = await SaveAsync(di, tokenSource.Token);

        // The source is cancelled and disposed only after the save has finished.
        tokenSource?.Cancel();
        tokenSource?.Dispose();

        return result ? 0 : 1;
    }

    private async Task<bool> SaveAsync(DirectoryInfo di, CancellationToken token)
    {
        // For values below 1 the file name carries no branch id, e.g. -1 gives
        // SyncStorageResult_at_dd-MM-yyyy-HH-mm.json.
        var fileName = BranchId < 1 ? _fileManager.GenerateFileName(Format) : _fileManager.GenerateFileName(Format, BranchId);

        // This uses the same threshold as the file name: 0 or -1 both fetch every active branch,
        // while 5 fetches only branch 5.
        var storage = BranchId < 1
            ? await _syncStorageService.GetStorageData(token)
            : await _syncStorageService.GetStorageDataByBranchId(BranchId, token);

        var isSaved = await StoreIntoFileAsync(di, fileName, storage, token);
        if (isSaved)
        {
            AnsiConsole.Write(new Text("SyncStorage result saved to file: " + Path.Combine(di.FullName, fileName), new Style(foreground: Color.Aqua)));
        }

        return isSaved;
    }

    private async Task<bool> StoreIntoFileAsync(DirectoryInfo di,
        string fileName,
        IEnumerable<StorageDataModel> data,
        CancellationToken token)
    {
        // Any value outside the two named members, such as a cast integer, throws instead of
        // writing.
        return Format switch
        {
            FileFormatEnum.Bin => await _fileManager.SaveAsBinAsync(di, fileName, data, token),
            FileFormatEnum.Json => await _fileManager.SaveAsJsonAsync(di, fileName, data, token),
            _ => throw new ArgumentException($"Unknown file format {nameof(Format)}")
        };
    }
}
