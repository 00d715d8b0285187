// Stand-in for the host SDK's Cyrofen.GoldenGate.PluginCommon (not served anywhere): the
// attribute, enums, delegate and media interfaces that the plug-in names, no more.
using System;
using System.Windows;
using System.Windows.Media;
using Cyrofen.GoldenGate.PluginCommon.DataSchema;

namespace Cyrofen.GoldenGate.PluginCommon
{
    /// <summary>
    /// Marks a class as a plug-in of the host, with its category and its id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute
    {
        public PluginInfoAttribute(string category, string id)
        {
            this.Category = category;
            this.Id = id;
        }

        public string Category { get; private set; }

        public string Id { get; private set; }
    }

    public enum ExecutePurpose
    {
        Launch,
        Edit,
        MediaFile
    }

    public enum FileType
    {
        None,
        Wkv,
        DocSmart
    }

    public enum MediaBaseType
    {
        Item,
        Folder
    }

    public enum WorkspaceTrayState
    {
        PanelVisibleOnly,
        e_AddingMedia,
        e_EditingMedia
    }

    public enum MediaChangeEventType
    {
        MediaChange_MediaItemModified
    }

    public enum ePASM_FEATURE_STATUS
    {
        FEATURE_NOT_DEFINED,
        FEATURE_ENABLED,
        FEATURE_DISABLED
    }

    /// <summary>
    /// The small names are the same values as the capitalised ones: the tray filter and the
    /// attach or embed choice use the small ones, the converters the capitalised ones.
    /// </summary>
    public enum MediaType
    {
        None,
        Image,
        Video,
        Audio,
        Project,
        PDF,
        Presentation,
        VideoPicture,
        Photo = Image,
        image = Image,
        video = Video,
        audio = Audio,
        page = Project
    }

    public delegate void MediaChange(MediaChangeEventType eType, int lMediaId);

    public interface IMediaBase
    {
        /// <summary>
        /// Full path of the media file.
        /// </summary>
        string Uri { get; }

        IServiceProvider MediaServiceProvider { get; }

        MediaBaseType Type { get; }
    }

    public interface IMediaItem : IMediaBase
    {
        MediaType MediaType { get; }

        FileType FileType { get; }

        long FileSize { get; }

        int Width { get; }

        int Height { get; }

        long MediaId { get; }

        string Caption { get; }

        ImageSource BigThumbnail { get; }
    }

    /// <summary>
    /// Pages of a project item. GetPage with Size.Empty gives a page at full size.
    /// </summary>
    public interface IPrintableService
    {
        int TotalPageCount { get; }

        bool PrintPreview { get; set; }

        PrintSetting UserPrintSetting { get; }

        ImageSource GetPage(int index, Size bound);
    }
}

namespace Cyrofen.GoldenGate.PluginCommon.DataSchema
{
    public class PrintSetting
    {
        public double? DPI { get; set; }

        public double PageWidthByInch { get; set; }

        public double PageHeightByInch { get; set; }
    }
}
