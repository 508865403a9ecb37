/*
 * Declares the shapes of news content. An INewsInfo item has an id, an optional date, a priority,
 * a size and a list of INews parts. Each part has a title and description as object sequences,
 * plus media items typed by MediaType. INewsManager shows news through a Dispatcher, takes the
 * account number and demo flag, and can abort a pending request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SmartOrders
{
    public enum MediaType
    {
        None = 0,
        Picture = 1,
        Audio = 2,
        Video = 3
    }

    public interface IMediaItem
    {
        string Uri { get; }
        string ClickUri { get; }
        MediaType Type { get; }
        double Width { get; }
        double Height { get; }
    }

    public interface ILink
    {
        string Description { get; }
        string NavigateUri { get; }
    }

    public interface INews
    {
        /// <summary>
        /// Title and Description are object sequences rather than strings, so consumers must handle
        /// each element's runtime type.
        /// </summary>
        IEnumerable<object> Title { get; }
        IEnumerable<object> Description { get; }
        ICollection<IMediaItem> MediaCollection { get; }
    }

    public interface INewsInfo
    {
        int Id { get; }
        DateTime? Date { get; }
        string Title { get; }
        int Priority { get; }
        int Width { get; }
        int Height { get; }
        List<INews> NewsSet { get; }
    }

    public interface INewsManager
    {
        void BeginShow(Dispatcher dispatcher);
        void SetAccountSettings(int accountNumber, bool isDemo);
        void AbortNewsRequest();
    }
}
