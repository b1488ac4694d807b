/*
 * Defines the root command line: a positional argument that defaults to "save", and three options,
 * each with a default, that the host binds into the handler's properties.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using PELNOVAN.CLI.SyncStorage.Enums;

namespace PELNOVAN.CLI.SyncStorage.Commands;

public class SaveCommand : RootCommand
{
    private readonly Func<string> _defaultCommandValue = () => "save";
    /// <summary>
    /// Defaults to branch 1; the handler treats any value below 1 as all active branches.
    /// </summary>
    private readonly Func<int> _defaultBranchIdOption = () => 1;
    private readonly Func<FileFormatEnum> _defaultFileFormatOption = () => FileFormatEnum.Json;
    /// <summary>
    /// The default output is the directory that holds the executable, not the current directory.
    /// </summary>
    private readonly Func<string> _defaultOutputPathOption = () =>
        new FileInfo(RootCommand.ExecutablePath).DirectoryName;

    public SaveCommand(string description) : base(description)
    {
        AddArgument(new Argument<string>(_defaultCommandValue));
        AddOption(new Option<int>(new[] { "--branchid", "-bid" }, _defaultBranchIdOption,
            "Branch identifier. -1 - to get all active branches") { IsRequired = true });
        AddOption(new Option<FileFormatEnum>(new[] { "--format", "-f" }, _defaultFileFormatOption,
            "File format ('Bin' or 'Json').") { IsRequired = true });
        AddOption(new Option<string>(new[] { "--output", "-o" }, _defaultOutputPathOption,
            "Output file path.") { IsRequired = true });
    }
}
