/*
 * Turns a news XML document into NewsInfo objects. A static constructor loads an XSD from the
 * assembly's embedded resources into a shared schema set. ValidateDocument checks against it,
 * collects every message and throws them together. LoadAll walks the newsSet elements under a
 * newsSets root and builds each set and its news items from attributes and child elements. Title
 * and description text is split into plain strings and Link objects using a marker syntax, and
 * mediaItem children become MediaItem objects. LoadAll does not validate, so callers that want
 * schema checks call ValidateDocument first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Schema;
using NLog;
using System.IO;

namespace SmartOrders.Domain
{
    public static class NewsLoader
    {
        /// <summary>
        /// If the resource name does not match, the stream is null and reading fails inside this
        /// static constructor, which surfaces as a TypeInitializationException the first time the
        /// class is used.
        /// </summary>
        static NewsLoader()
        {
            var assemblyInfo = typeof(NewsInfo).Assembly;

            var schemaStream = assemblyInfo.GetManifestResourceStream("SmartOrders.Domain.News.NewsSchema.xsd");
            schemaSet = new XmlSchemaSet();
            schemaSet.Add(XmlSchema.Read(schemaStream, null));
        }

        /// <summary>
        /// Element and attribute names expected in the XML; NewsId and Id hold the same name.
        /// </summary>
        private class NewsTag
        {
            public const string NewsSet = "newsSet";
            public const string NewsSets = "newsSets";
            public const string News = "news";
            public const string NewsId = "id";
            public const string Date = "date";
            public const string Title = "title";
            public const string Description = "description";
            public const string Multimedia = "multimedia";
            public const string MediaItem = "mediaItem";
            public const string Width = "width";
            public const string Height = "height";

            public const string Id = "id";
            public const string Priority = "priority";
            public const string Uri = "uri";
            public const string ClickUri = "clickUri";
            public const string Type = "type";
        }

        #region Fields
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private static readonly string HyperlinkPattern = @"(#@[\s\S]+?\#\#[\s\S]+?@#)";
        private static readonly string HyperlinkElementsPattern = @"#@|##|@#";

        private static readonly XmlSchemaSet schemaSet;
        #endregion Fields

        #region Public
        /// <summary>
        /// Every schema error is appended as a "- " line and all of them are thrown in one
        /// exception, so this method either throws or returns true and never returns false.
        /// </summary>
        public static bool ValidateDocument( XDocument document )
        {
            if ( document == null )
                throw new ArgumentNullException( "document" );

            bool errors = false;
            StringBuilder validateError = new StringBuilder();

            document.Validate( schemaSet, ( o, e ) =>
            {
                validateError.AppendLine( "- " + e.Message );
                errors = true;
            } );

            if ( errors )
            {
                throw new Exception( validateError.ToString() );
            }

            return true;
        }

        public static List<INewsInfo> LoadAll( XDocument xNewsInfoDoc )
        {
            try
            {
                // Elements on an XDocument looks only at the root element, so a root not named
                // newsSets gives an empty sequence and the result is an empty list.
                var xNewsSets = xNewsInfoDoc.Elements( NewsTag.NewsSets );
                var xNewsSetCollection = xNewsSets.Elements( NewsTag.NewsSet );

                var resultList = new List<INewsInfo>();
                if ( xNewsSetCollection != null )
                {
                    foreach ( var xNewsSet in xNewsSetCollection )
                    {
                        var newsInfo = LoadNewsInfo( xNewsSet );
                        resultList.Add(newsInfo);
                    }
                    return resultList;
                }
                else
                {
                    throw new Exception( "File doesn`t contain news" );
                }
            }
            catch ( Exception ex )
            {
                throw ex;
            }

        }
        #endregion Public

        #region Utils
        /// <summary>
        /// Every attribute is optional. Id and date use int.Parse and DateTime.Parse, so malformed
        /// text throws FormatException, and dates are read with the current culture. Priority,
        /// width and height use the XAttribute casts, which parse XML number format.
        /// </summary>
        private static NewsInfo LoadNewsInfo( XElement xNewsSet )
        {
            if (xNewsSet == null)
                throw new ArgumentNullException("xNewsSet");

            int id = 0;
            var idAttribute = xNewsSet.Attribute(NewsTag.Id);
            if (idAttribute != null)
                id = int.Parse(idAttribute.Value);

            DateTime? date = null;
            var dateAttribute = xNewsSet.Attribute(NewsTag.Date);
            if (dateAttribute != null)
                date = DateTime.Parse(dateAttribute.Value);

            string title = string.Empty;
            var titleAttribute = xNewsSet.Attribute(NewsTag.Title);
            if (titleAttribute != null)
                title = (string)titleAttribute;

            int priority = 0;
            var priorityAttribute = xNewsSet.Attribute(NewsTag.Priority);
            if (priorityAttribute != null)
                priority = (int)priorityAttribute;

            int width = 0;
            var widthAttribute = xNewsSet.Attribute(NewsTag.Width);
            if (widthAttribute != null)
                width = (int)widthAttribute;

            int height = 0;
            var heightAttribute = xNewsSet.Attribute(NewsTag.Height);
            if (heightAttribute != null)
                height = (int)heightAttribute;

            // News children are read in document order, and a set without any gives an empty list.
            var xNewsCollection = xNewsSet.Elements(NewsTag.News);
            var newsList = new List<INews>();
            foreach (var xSingleNews in xNewsCollection)
            {
                var news = LoadSingleNews( xSingleNews );
                newsList.Add(news);
            }

            return new NewsInfo(id, date, title, priority, width, height, newsList);
        }

        /// <summary>
        /// A missing title or description leaves that field null, not empty. A multimedia element
        /// without mediaItem children gives an empty list, while having no multimedia element at
        /// all leaves the collection null.
        /// </summary>
        private static News LoadSingleNews( XElement xSingleNews )
        {
            if ( xSingleNews == null )
                throw new ArgumentNullException( "xSingleNews" );

            List<object> title = null;
            List<object> description = null;
            List<IMediaItem> multimedia = null;

            var titleElement = xSingleNews.Element( NewsTag.Title );
            if ( titleElement != null )
                title = LoadTextWithHyperlinks( titleElement.Value );

            var dicriptionElement = xSingleNews.Element( NewsTag.Description );
            if ( dicriptionElement != null )
                description = LoadTextWithHyperlinks( dicriptionElement.Value );

            var xMultimedia = xSingleNews.Element( NewsTag.Multimedia );
            if ( xMultimedia != null )
            {
                var mediaItems = xMultimedia.Elements( NewsTag.MediaItem );
                if ( mediaItems != null )
                    multimedia = LoadMultimedia( mediaItems );
            }

            return new News(title, description, multimedia);
        }

        private static List<object> LoadTextWithHyperlinks( string text )
        {
            var resultTextList = new List<object>();

            var resultStrings = Regex.Split( text.Trim(), HyperlinkPattern );
            resultStrings = ClearEmptyItems( resultStrings );
            foreach ( var resultString in resultStrings )
            {
                var isHyperlinkString = Regex.IsMatch( resultString, HyperlinkPattern );
                if ( isHyperlinkString )
                {
                    string[] hyperlinkParts = Regex.Split( resultString, HyperlinkElementsPattern );
                    hyperlinkParts = ClearEmptyItems( hyperlinkParts );
                    // A marker that does not give exactly two non-blank parts stays as raw text:
                    // "#@ ##page1@#" leaves only "page1" after cleaning, so the whole marker
                    // string is kept.
                    if ( hyperlinkParts.Length == 2 )
                    {
                        resultTextList.Add( new Link( hyperlinkParts[0], hyperlinkParts[1] ) );
                    }
                    else
                    {
                        resultTextList.Add( resultString );
                    }
                }
                else
                {
                    resultTextList.Add( resultString );
                }
            }
            return resultTextList;
        }

        /// <summary>
        /// Items are kept untrimmed; only pieces that are empty or whitespace-only are removed.
        /// </summary>
        private static string[] ClearEmptyItems( string[] strings )
        {
            var trueStrings = new List<string>();
            foreach ( var stringItem in strings )
            {
                if ( !string.IsNullOrEmpty( stringItem.Trim() ) )
                    trueStrings.Add( stringItem );
            }

            return trueStrings.ToArray();
        }

        /// <summary>
        /// Missing uri or clickUri attributes become null. A missing type makes Enum.Parse throw
        /// ArgumentNullException, and an unknown name throws ArgumentException; matching is
        /// case-insensitive. Width and height default to 0.
        /// </summary>
        private static List<IMediaItem> LoadMultimedia( IEnumerable<XElement> xMultimedia )
        {
            var mediaCollection = new List<IMediaItem>();
            foreach(var media in xMultimedia)
            {
                var uri = (string)media.Attribute( NewsTag.Uri );
                var clickUri = (string)media.Attribute( NewsTag.ClickUri );
                var type = (MediaType)Enum.Parse( typeof( MediaType ), (string)media.Attribute( NewsTag.Type ), ignoreCase: true);

                double width = 0;
                var widthAttribute = media.Attribute( NewsTag.Width );
                if ( widthAttribute != null )
                    width = (double)widthAttribute;

                double height = 0;
                var heightAttribute = media.Attribute( NewsTag.Height );
                if ( heightAttribute != null )
                    height = (double)heightAttribute;

                var mediaItem = new MediaItem(uri, clickUri, type, width, height);

                mediaCollection.Add( mediaItem );
            }
            return mediaCollection;
        }

        #endregion Utils
    }
}
