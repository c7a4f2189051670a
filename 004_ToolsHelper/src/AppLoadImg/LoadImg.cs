namespace ToolsHelper.AppLoadImg
{
    /// <summary>
    /// The program images the windows load at start: icons, logos and backgrounds.
    /// </summary>
    public enum LoadImg
    {
        ICO,
        ICON,
        AppIco,
        ProgramIcon,
        Logo_ico,
        LOGO,
        littleImg,
        Small,
        Override,
        Bg,
        ButtonIcon,
        symeVex
    }
}
