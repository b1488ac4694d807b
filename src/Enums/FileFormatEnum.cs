/*
 * Selects the output file type: Bin writes bytes, Json writes indented text.
 */
namespace PELNOVAN.CLI.SyncStorage.Enums;

public enum FileFormatEnum
{
    Bin,
    Json
}
