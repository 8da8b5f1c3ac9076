/*
 * Provides the shared behaviour of a draggable item tile whose visuals live in an ItemViewBase
 * supplied by the subclass. The constructor hands itself to that view, installs the view as the
 * border's child, forwards size changes to it, and wires touch-down, touch-up and double-tap input
 * to this class's own events. Title, selection and editability are stored on the view, so they
 * only work once the constructor has set m_view. Thumbnails go through ThumbnailSource, which maps
 * three marker strings to built-in icons and sends any other value to LoadThumbnail. If that load
 * fails, LoadDefaultThumbnail sets ThumbnailSource again with a marker. Subclasses supply equality
 * and paste-item construction.
 */
using System;
using System.Windows;
using ActivityCenter.LocalContent;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.LocalContent.UI;
using mivaVel.Behaviors;
using mivaVel.Extensions;
using mivaVel.Input;
using ActivityCenter.ZALVINEX;
using mivaVel.Table.Utilities;
using mivaVel.Controls;
using ActivityCenter.Controls;
using System.Windows.Media.Imaging;
using StringLibrary = mivaVel.Resources.StringLibrary;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// This class represents the item behaviours and the basic logic. The 
    /// view is populated by the concrete implementation that initializes the view instance.
    /// </summary>
    public abstract class ItemBase : DraggableBorder
    {
        /// <summary>
        /// Kind of content an item stands for; TypeFromMediaType produces only three of these from
        /// media types and returns Unknown for everything else.
        /// </summary>
        public enum Type
        {
            TableApplication,
            TableContent,
            Folder,
            SpecialFolder,
            NotebookFile,
            Unknown
        }

        /// <summary>
        /// Opacity used to gray an item out; IsGrayedOut reads back by comparing Opacity with this
        /// exact value, so any other reduced opacity counts as not grayed.
        /// </summary>
        private const double kGrayedOut = 0.3;

        #region Events

        /// <summary>
        /// Raised from OnItemTouchDown and OnControlTouchDown with this item as sender rather than
        /// the element that received the contact.
        /// </summary>
        public event TouchContactEventHandler TouchDown;
        public event TouchContactEventHandler TouchUp;

        /// <summary>
        /// Delegate for item-level commands; the payload carried in DataEventArgs is the item
        /// itself.
        /// </summary>
        public delegate void ItemCommandEventHandler(Object sender, DataEventArgs<ItemBase> e);

        // double tap happened on the item
        public event ItemCommandEventHandler DoubleTap;

        // user opened this item
        public event ItemCommandEventHandler OpenButtonClicked;

        #endregion

        /// <summary>
        /// View built by the subclass; nearly every property here reads or writes through it, which
        /// is why the constructor assigns it before anything else.
        /// </summary>
        protected ItemViewBase m_view;

        /// <summary>
        /// Marker strings recognised by ThumbnailSource and IsSpecialIcon; setting ThumbnailSource
        /// to one of them shows a built-in icon instead of loading a file.
        /// </summary>
        protected string kSpecialPathToFolderIcon = "::FOLDER_ICON::";
        protected string kDefaultActivityPackIcon = "::ACTIVITY_PACK_ICON::";
        protected string kDefaultApplicationIcon = "::APPLICATION_ICON::";

        /// <summary>
        /// Order matters here: m_view is assigned and UpdateView called before TitleText is set,
        /// because TitleText writes into the view's title block, and DisableAllBehaviours runs
        /// before double tap is switched on so the reset does not turn it off again.
        /// </summary>
        public ItemBase( ItemViewBase view, Type type, string title, string filename )
        {
            ItemType = type;
            FileName = filename;

            m_view = view;
            m_view.UpdateView( this );
            Child = m_view;

            // Keeps the view laid out to the border's new size each time the size changes.
            SizeChanged += ( s, e ) =>
            {
                m_view.Resize( e.NewSize );
            };

            TitleText = title;

            TouchInputManager.AddTouchContactDownHandler( this, OnItemTouchDown );
            TouchInputManager.AddTouchContactUpHandler( this, OnItemTouchUp );

            DisableAllBehaviours();
            IsDoubleTapEnabled = true;
            DoubleTapBehavior.DoubleTapped += OnItemDoubleTapped;

            IsSelected = false;
            CornerRadius = new System.Windows.CornerRadius( 6 );
        }

        /// <summary>
        /// True only for an exact, case-sensitive match with one of the three marker strings.
        /// </summary>
        protected bool IsSpecialIcon( string filename )
        {
            return filename == kSpecialPathToFolderIcon || filename == kDefaultActivityPackIcon || filename == kDefaultApplicationIcon;
        }

        public Type ItemType { get; private set; }

        private String InternalTitle { get; set; }
        /// <summary>
        /// Keeps the title in a private property and mirrors it into the view's title text block on
        /// each set; reading returns the stored value, not the text block.
        /// </summary>
        public String TitleText
        {
            get
            {
                return InternalTitle;
            }
            set
            {
                InternalTitle = value;
                m_view.TitleTextBlock.Text = InternalTitle;
            }
        }

        /// <summary>
        /// Selection state is held only by the view; virtual so subclasses can add behaviour around
        /// it.
        /// </summary>
        public virtual bool IsSelected
        {
            get { return m_view.IsSelected; }
            set { m_view.IsSelected = value; }
        }

        public bool IsEditable
        {
            get
            {
                return m_view.IsEditable;
            }
            set
            {
                m_view.IsEditable = value;
            }
        }

        public String FileName { get; set; }

        public ItemViewBase ItemView
        {
            get { return m_view; }
        }

        public abstract bool RepresentsTheSame( ItemBase another );

        /// <summary>
        /// Compares by string equality against MediaType constants; null or any unlisted media type
        /// yields Unknown, so Folder and SpecialFolder never come from here.
        /// </summary>
        public static Type TypeFromMediaType( String mediaType )
        {
            if ( mediaType == MediaType.TableApplication )
            {
                return Type.TableApplication;
            }
            if ( mediaType == MediaType.TableContent )
            {
                return Type.TableContent;
            }
            if ( mediaType == MediaType.NotebookFile )
            {
                return Type.NotebookFile;
            }
            return Type.Unknown;
        }

        /// <summary>
        /// Setting true dims the item to 0.3 opacity and false restores 1.0; reading compares
        /// exactly with 0.3, so an opacity of 0.5 set elsewhere reads as not grayed out.
        /// </summary>
        public virtual bool IsGrayedOut
        {
            get
            {
                return Opacity == kGrayedOut;
            }
            set
            {
                if ( value )
                {
                    Opacity = kGrayedOut;
                }
                else
                {
                    Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Returns a localized name only for TableApplication and TableContent; every other type
        /// yields an empty string.
        /// </summary>
        public static string TypeNameFromType( Type type )
        {
            if ( type == ItemBase.Type.TableApplication )
            {
                return StringLibrary.SMARTTableApplication;
            }
            if ( type == ItemBase.Type.TableContent )
            {
                return StringLibrary.SMARTTableActivityPack;
            }
            return "";
        }

        /// <summary>
        /// Path of the last successfully loaded thumbnail file; empty while a built-in icon is
        /// shown or after a failed load.
        /// </summary>
        protected string m_thumbnailFilename;

        /// <summary>
        /// Setting first shows the frame and backdrop and clears the stored filename, then either
        /// shows a built-in icon with frame and backdrop hidden, or calls LoadThumbnail, which
        /// stores the path only on success; reading thus returns a file path or an empty string,
        /// never a marker.
        /// </summary>
        public virtual string ThumbnailSource
        {
            get { return m_thumbnailFilename; }
            set
            {
                m_view.ThumbnailFrame.Visibility = Visibility.Visible;
                m_view.ThumbnailBackdrop.Visibility = Visibility.Visible;

                m_thumbnailFilename = string.Empty;

                if ( value == kSpecialPathToFolderIcon )
                {
                    // the filename is special path for icon
                    BitmapImage bitmap = ActivityCenter.Resources.ImageLibrary.ContentIcons.Folder.ToBitmapImage();
                    m_view.ThumbnailImage.Source = bitmap;
                    m_view.ThumbnailFrame.Visibility = Visibility.Hidden;
                    m_view.ThumbnailBackdrop.Visibility = Visibility.Hidden;
                }
                else if ( value == kDefaultActivityPackIcon )
                {
                    // the filename is special path for icon
                    BitmapImage bitmap = ActivityCenter.Resources.ImageLibrary.ContentIcons.Activity16x9.ToBitmapImage();
                    m_view.ThumbnailImage.Source = bitmap;
                    m_view.ThumbnailFrame.Visibility = Visibility.Hidden;
                    m_view.ThumbnailBackdrop.Visibility = Visibility.Hidden;
                }
                else if ( value == kDefaultApplicationIcon )
                {
                    // the filename is special path for icon
                    BitmapImage bitmap = ActivityCenter.Resources.ImageLibrary.ContentIcons.Application.ToBitmapImage();
                    m_view.ThumbnailImage.Source = bitmap;
                    m_view.ThumbnailFrame.Visibility = Visibility.Hidden;
                    m_view.ThumbnailBackdrop.Visibility = Visibility.Hidden;
                }
                else
                {
                    LoadThumbnail( value );
                }
            }
        }

        /// <summary>
        /// Fallback after a thumbnail file cannot be loaded: TableContent items get the
        /// activity-pack icon and every other type, applications included, gets the folder icon.
        /// </summary>
        protected void LoadDefaultThumbnail()
        {
            if ( ItemType == Type.TableContent )
            {
                ThumbnailSource = kDefaultActivityPackIcon;
            }
            else
            {
                ThumbnailSource = kSpecialPathToFolderIcon;
            }
        }

        /// <summary>
        /// With crop true the file is read through System.Drawing and cropped to a rectangle from
        /// the utilities helper; with crop false the whole file is loaded through a URI. Either way
        /// the image takes the frame's height and a width capped at the frame's width, and any
        /// exception, such as a missing or unreadable file, falls back to the default icon.
        /// </summary>
        protected void LoadThumbnail( string file, bool crop = true )
        {
            // crop the thumbnail
            try
            {
                if ( crop )
                {
                    using ( System.Drawing.Bitmap sourceBitmap = new System.Drawing.Bitmap( file ) )
                    {
                        BitmapSource cachedImage = ExtensionsWPF.BuildBitmapSource(sourceBitmap);

                        // The ToolKit generates Thumbpaks which use the incorrect format for alpha cutouts for the activity pack thumbnail wich produce black corners.  To combat this
                        // we need to crop the image.  

                        //Using ActualWidth/ActualHeight leaves the possibly to get an infinite result which then causes an out of range exception on the crop rectangle
                        Int32Rect cropRect = Utilities.GetCropRectForIncorrectToolkitThumbnailAlpha(cachedImage);

                        m_view.ThumbnailImage.Source = new CroppedBitmap(cachedImage, cropRect);

                        // Aspect comes from the crop rectangle, not the source bitmap: a 160x90
                        // crop gives about 1.78, so in a 100-high frame the width becomes 178
                        // unless the frame is narrower.
                        double aspectRatio = (double)( cropRect.Width ) / (double)( cropRect.Height );

                        m_view.ThumbnailImage.Stretch = System.Windows.Media.Stretch.Fill;
                        m_view.ThumbnailImage.Height = m_view.ThumbnailFrame.Height;
                        m_view.ThumbnailImage.Width = Math.Min( m_view.ThumbnailImage.Height * aspectRatio, m_view.ThumbnailFrame.Width );
                    }
                }
                else
                {
                    // no need to crop the thumbnail, set the whole image.
                    BitmapImage bi = new BitmapImage( new Uri( file ) );
                    // Aspect from the pixel size, e.g. 400x300 gives 1.33 and a 100-high frame
                    // yields a width of 133, capped at the frame width.
                    double aspectRatio = (double)( bi.PixelWidth ) / (double)( bi.PixelHeight );

                    m_view.ThumbnailImage.Source = bi;

                    m_view.ThumbnailImage.Stretch = System.Windows.Media.Stretch.Fill;
                    m_view.ThumbnailImage.Height = m_view.ThumbnailFrame.Height;
                    m_view.ThumbnailImage.Width = Math.Min( m_view.ThumbnailImage.Height * aspectRatio, m_view.ThumbnailFrame.Width );
                }

                // Reached only when loading succeeded; the catch path sets a marker instead, which
                // leaves the stored filename empty.
                m_thumbnailFilename = file;
            }
            catch ( Exception )
            {
                LoadDefaultThumbnail();
            }
        }

        /// <summary>
        /// Registered with TouchInputManager in the constructor; these re-raise the contact on this
        /// item's own events so listeners see the item as sender.
        /// </summary>
        protected void OnItemTouchDown( object sender, TouchContactEventArgs e )
        {
            if ( TouchDown != null )
            {
                TouchDown( this, e );
            }
        }
        protected void OnItemTouchUp( object sender, TouchContactEventArgs e )
        {
            if ( TouchUp != null )
            {
                TouchUp( this, e );
            }
        }

        /// <summary>
        /// For routed events that carry no touch contact, so TouchDown subscribers must accept
        /// arguments whose contact is null when raised from here.
        /// </summary>
        protected void OnControlTouchDown( object sender, RoutedEventArgs e )
        {
            if ( TouchDown != null )
            {
                // HAX: This routed event has no contact.
                TouchDown( this, new TouchContactEventArgs( e.RoutedEvent, null ) );
            }
        }

        /// <summary>
        /// Subscribed to DoubleTapBehavior in the constructor; wraps this item in DataEventArgs so
        /// handlers know which item was tapped.
        /// </summary>
        protected virtual void OnItemDoubleTapped( object sender )
        {
            // Send the double tap event to listeners
            if ( DoubleTap != null )
            {
                DoubleTap( this, new DataEventArgs<ItemBase>( this ) );
            }
        }

        /// <summary>
        /// Item Open button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void OnItemOpenButtonClicked( object sender, EventArgs e )
        {
            // Does nothing when nobody has subscribed; otherwise passes this item as the event
            // data.
            if ( OpenButtonClicked != null )
            {
                OpenButtonClicked( this, new DataEventArgs<ItemBase>( this ) );
            }
        }

        /// <summary>
        /// Each subclass decides how the item is pasted elsewhere; FileItem, for example, returns a
        /// paste item pointing at its temporary local copy.
        /// </summary>
        public abstract IPasteItem BuildPasteItem();
    }
}
