/*
 * Lists the menu entries; declaration order sets each integer value, so Upload is zero and
 * inserting a member shifts every later value.
 */
namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.Enums {
    public enum DrawMenuEnum {
        Upload,
        EZDrive,
        Home,
        LocalFilesUrl,
        Settings,
        Signin,
        SignOut,
        Sync,
        About,
        Help,
        ChangeOrganization,
        BluetoothDevices,
        ConfigureInspectionNaming,
        DeleteAccount,
        ResetEZDriveCounter
    }
}
