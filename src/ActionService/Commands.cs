/*
 * Numbers each command in the 0x0001xxxx range, from 0x01 to 0x1F. HandlerBase writes the value as
 * the payload's first four bytes with BitConverter, so on a little-endian host INSTALL_MODULE,
 * 0x00010017, goes out as 17 00 01 00.
 */
namespace Ixtelin.ActionService
{
    /// <summary>
    /// The command that starts every payload, as a little-endian UInt32. An answer to a pushed
    /// message is that message's command with its top bit set.
    /// </summary>
    public enum Commands : uint
    {
        RegisterForUpdates = 0x00010001,
        UpdatesAvailable = 0x00010002,
        CHECK_UPDATE_INFO = 0x00010003,
        /// <summary>
        /// Its answer carries the top bit: 0x00010004 becomes 0x80010004.
        /// </summary>
        PrepareForUpdate = 0x00010004,
        ModuleDownloadProgress = 0x00010005,
        ModuleDownloadComplete = 0x00010006,
        ModuleInstallStart = 0x00010007,
        ModuleInstallComplete = 0x00010008,
        OptionalModuleInstallStart = 0x00010009,
        OptionalModuleInstallComplete = 0x0001000A,
        OptionalModuleUninstallStart = 0x0001000B,
        OptionalModuleUninstallComplete = 0x0001000C,
        ADD_INSTALLED_MODULE = 0x0001000D,
        CANCEL_MODULE_DOWNLOAD = 0x0001000E,
        CLEAR_REGISTERED_DEVICES = 0x0001000F,
        DOWNLOAD_MODULE = 0x00010010,
        GET_SETTINGS = 0x00010011,
        GET_INSTALLED_OPTIONAL_MODULES = 0x00010012,
        GET_AVAILABLE_OPTIONAL_MODULES = 0x00010013,
        GET_OPTIONAL_MODULES = 0x00010014,
        GET_REGISTERED_DEVICES = 0x00010015,
        GET_UPDATE_INFO = 0x00010016,
        INSTALL_MODULE = 0x00010017,
        PAUSE_MODULE_DOWNLOAD = 0x00010018,
        REGISTER_DEVICES = 0x00010019,
        REMOVE_INSTALLED_MODULE = 0x0001001A,
        SET_ENDPOINT = 0x0001001B,
        SET_ICON_PATH = 0x0001001C,
        OPEN_VIEW_MODE = 0x0001001D,
        UNINSTALL_MODULE = 0x0001001E,
        UNREGISTER_DEVICES = 0x0001001F,
    }
}
