using System;
using System.Drawing;
using Com.VelneLia.AudioServer.Data;
using Com.VelneLia.AudioServer.IO;
using Com.VelneLia.AudioServer.Net;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;
using FontStyle = SlimDX.DirectWrite.FontStyle;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines a visual tree for the manifest that can initiate playback.
    /// </summary>
    /// 
    /// <remarks>
    /// Essentially, a <see cref="ManifestTree"/> is a tree view adapted for
    /// touch devices, that is, items are laid out vertically so that they can
    /// fill the full width of the control and have minimum height so that they
    /// can be reliabily selected using a touch device.
    /// </remarks>
    /// 
    internal class ManifestTree : Widget
    {
        #region Constants

        /// <summary>
        /// Every header and track row is this tall. ContentHeight, ContentTop, OnTouchDown and
        /// OnRender all count one row per line, so drawing and hit-testing move together when this
        /// changes.
        /// </summary>
        private const float LineSpacing = 25.0f;

        #endregion

        #region Fields

        /// <summary>
        /// Defines the solid color black brush.
        /// </summary>
        /// 
        private readonly SolidColorBrush brushBlack;

        /// <summary>
        /// Defines the track name brush.
        /// </summary>
        /// 
        private readonly SolidColorBrush brushTrack;
        
        private readonly string deviceId;
        private readonly Manifest manifest;

        /// <summary>
        /// Defines the widget used to scroll the content of the control.
        /// </summary>
        /// 
        private readonly Scroller scroller;

        /// <summary>
        /// Defines the style used to draw the dashed lines that connect
        /// playlists to track names.
        /// </summary>
        /// 
        private readonly StrokeStyle strokeStyle;

        /// <summary>
        /// Defines the track format, which is used for non-playing track names.
        /// </summary>
        /// 
        private readonly TextFormat textFormatTrack;

        /// <summary>
        /// Defines the track list format, which is used for track list names.
        /// </summary>
        /// 
        private readonly TextFormat textFormatTrackList;

        /// <summary>
        /// Defines the track selection format, which is used for the name of the
        /// track being played back.
        /// </summary>
        /// 
        private readonly TextFormat textFormatTrackSelection;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Constructs a new instance of the <see cref="ManifestTree"/> class
        /// using the specified parent device.
        /// </summary>
        /// 
        /// <param name="target">
        /// The target for the rendering operation.
        /// </param>
        /// 
        /// <param name="deviceId">
        /// The physical ID of the device associated with the tree.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if the specified device ID is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception throw if the device ID is invalid.
        /// </exception>
        /// 
        public ManifestTree(RenderTarget target, string deviceId) : base(target)
        {
            // Any failure below disposes whatever resources were already managed, then rethrows,
            // so a half-built tree does not hold on to them.
            try
            {
                // The null check runs before Device.IsValidId, so a null ID is reported as
                // ArgumentNullException.
                if (deviceId == null)
                {
                    throw new ArgumentNullException("deviceId");
                }

                if (!Device.IsValidId(deviceId))
                {
                    throw new AudioServerException(
                        "The specified device ID '" + deviceId +
                        "' is invalid.");
                }
                this.deviceId = deviceId;
                this.manifest = Program.Settings.Manifest;

                this.IsClipped = true;
                this.IsTouchEnabled = true;
                this.IsWheelEnabled = true;

                // Create the resources needed for drawing content.
                this.brushBlack = this.ManageBrush(Color.Black);
                // Track names use this colour (8, 82, 156); headers, markers and connector lines
                // use black.
                this.brushTrack = this.ManageBrush(0x08, 0x52, 0x9C);

                this.textFormatTrackSelection = this.ManageFormat(18.0f,
                    FontWeight.Bold, FontStyle.Italic);
                this.textFormatTrackList = this.ManageFormat(18.0f,
                    FontWeight.Bold);
                this.textFormatTrack = this.ManageFormat(18.0f, FontWeight.Normal,
                    FontStyle.Italic);
                StrokeBuilder builder = new StrokeBuilder();
                builder.DashStyle = DashStyle.Dash;
                this.strokeStyle = this.Manage(builder.ToStroke(target));

                // Create the widgets used to scroll the content of the control.
                this.scroller = this.Add(new Scroller(target));
                // The content starts scrolled to the top.
                this.scroller.Percent = 0.0f;
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the height of all the content in the control.
        /// </summary>
        /// 
        /// <value>
        /// The height of all the content in the control.
        /// </value>
        /// 
        private float ContentHeight
        {
            get
            {
                // Each track list takes one header line plus one line per track, and an empty list
                // still takes its header line. For example, lists of 3 and 0 tracks give 1 + 3 + 1
                // + 0 = 5 lines, which is 125 units.
                int lines = 0;

                // Count, adding 1 for each track list header.
                this.manifest.TrackLists.ForEach(trackList => lines += 1 + trackList.Count);

                return lines * ManifestTree.LineSpacing;
            }
        }

        /// <summary>
        /// Gets the top of the content of the control. The coordinates are
        /// client coordinates.
        /// </summary>
        /// 
        /// <value>
        /// The top of the content under the control.
        /// </value>
        /// 
        private float ContentTop
        {
            get
            {
                float y = 0.0f;

                // A hidden scroller means everything fits, so content is drawn from y = 0 whatever
                // Percent holds.
                if (this.scroller.IsVisible)
                {
                    // Percent 0 shows the top, and 1 shifts content up by the whole overflow. For
                    // example, 500 units of content in a 300-unit control at 0.5 gives a top of
                    // -100.
                    y -= this.scroller.Percent *
                        (this.ContentHeight - this.Height);
                }

                return y;
            }
        }

        /// <summary>
        /// Gets the recommended client bounds for the scroller using the width
        /// of the scroller, the height of the control and zero for the x and y
        /// values.
        /// </summary>
        /// 
        /// <value>
        /// The recommended client boudns for the scroller using the width of the
        /// scroller, the height of the control and zero for the x and y values.
        /// </value>
        /// 
        private RectangleF ScrollerBounds
        {
            get
            {
                // The scroller sits flush against the right edge and spans the full height.
                return new RectangleF()
                {
                    X = this.Width - this.scroller.Width,
                    Y = 0,
                    Width = this.scroller.Width,
                    Height = this.Height,
                };
            }
        }

        /// <summary>
        /// Gets the identifier of the track currently being played.
        /// </summary>
        /// 
        /// <value>
        /// The idenfitier of the track currently being played.
        /// </value>
        /// 
        private string SelectedTrackId
        {
            get
            {
                Connection connection = Program.Connections.Find(this.deviceId);
                if (connection == null ||
                    connection.State != ConnectionState.Ready ||
                    connection.Status == null ||
                    connection.Status.TrackId == null)
                {
                    // A missing connection, one that is not Ready, or one with no reported track
                    // gives an empty string instead of null.
                    return string.Empty;
                }

                return connection.Status.TrackId;
            }
        }

        /// <summary>
        /// Gets the identifier of the track list which contains the track
        /// identifier currently being played.
        /// </summary>
        /// 
        /// <value>
        /// The idenfitier of the track currently being played.
        /// </value>
        /// 
        private string SelectedTrackListId
        {
            get
            {
                // This uses the same fallback as SelectedTrackId. Both read the connection again
                // on each access, so the highlight follows its current state every frame.
                Connection connection = Program.Connections.Find(deviceId);
                if (connection == null ||
                    connection.State != ConnectionState.Ready ||
                    connection.Status == null ||
                    connection.Status.TrackListId == null)
                {
                    return string.Empty;
                }

                return connection.Status.TrackListId;
            }
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Raises the <see cref="MouseWheel"/> event.
        /// </summary>
        /// 
        /// <param name="delta">
        /// A signed count of the number of detents the wheel has rotated. A
        /// detent is one notch of the wheel.
        /// </param>
        /// 
        public override void OnMouseWheel(int delta)
        {
            base.OnMouseWheel(delta);

            // OnLayout shows the scroller only when content is taller than the control, so the
            // divisor below is positive whenever this point is passed.
            if (!this.scroller.IsVisible)
            {
                return;
            }

            float height = this.ContentHeight;
            float clientHeight = this.Height;
            // One wheel event moves a quarter of the visible height, turned into a fraction of the
            // scrollable overflow. For example, 300 units visible and 500 of content give 75 / 200
            // = 0.375.
            float step = 0.25f * this.Height;
            float offset = step / (height - clientHeight);

            // Only the sign of delta is used. A positive delta scrolls toward the top, whatever
            // its size.
            if (delta > 0)
            {
                offset *= -1.0f;
            }

            this.scroller.Percent += offset;
        }

        /// <summary>
        /// Raises the <see cref="TouchDown"/> event.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch down in client coordinates.
        /// </param>
        /// 
        public override void OnTouchDown(PointF location)
        {
            base.OnTouchDown(location);

            Connection connection = Program.Connections.Find(this.deviceId);

            // Touches are ignored while there is no connection or a transaction is still being
            // processed.
            if (connection == null || connection.IsTransactionProcessing)
            {
                return;
            }

            // Calculate the coordinates relative to the content.
            float y = location.Y - this.ContentTop;
            int lineIndex = (int)(y / ManifestTree.LineSpacing);
            int index = 0;

            foreach (TrackList list in this.manifest.TrackLists)
            {
                // Touching a header plays that list from its first track. An empty list's header
                // starts nothing but still counts as a line.
                if (index == lineIndex && list.Count > 0)
                {
                    PlayTransaction transaction = new PlayTransaction(
                        list.Id, list[0]);
                    connection.BeginTransaction(transaction);

                    return;
                }
                // The index walks lines in the same order as ContentHeight and OnRender: the
                // header, then its tracks.
                index++;

                foreach (string trackId in list)
                {
                    if (index == lineIndex)
                    {
                        PlayTransaction transaction = new PlayTransaction(
                            list.Id, trackId);
                        connection.BeginTransaction(transaction);

                        return;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="LayoutChanged"/> event.
        /// </summary>
        /// 
        protected override void OnLayout()
        {
            base.OnLayout();

            float height = this.ContentHeight;
            float clientHeight = this.Height;

            // The scroller is shown only when content overflows. Range is the visible fraction,
            // for example 300 / 500 = 0.6.
            if (height > clientHeight)
            {
                this.scroller.IsVisible = true;
                this.scroller.Bounds = this.ScrollerBounds;
                this.scroller.Range = clientHeight / height;
            }
            else
            {
                this.scroller.IsVisible = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="Render"/> event.
        /// </summary>
        /// 
        protected override void OnRender()
        {
            // Assumes BeginDraw has already been called and that any required
            // transforms and clips will be reset after this call is complete.
            base.OnRender();

            // When the scroller is shown, text is narrowed by its width so names do not run
            // underneath it.
            float clientWidth = this.Width -
                (this.scroller.IsVisible ? this.scroller.Width : 0);
            float y = this.ContentTop;

            this.Graphics.DrawTextOptions = DrawTextOptions.Clip;

            this.manifest.TrackLists.ForEach(trackList =>
            {
                // Draw the list header.
                this.Graphics.Brush = this.brushBlack;
                this.Graphics.StrokeWidth = 1.0f;
                // The header marker is an 8 by 8 square left of the name. The half-unit offsets
                // here and below put 1-unit strokes on pixel centres.
                this.Graphics.FillRectangle(0.5f, y + 9.5f, 8, 8);

                this.Graphics.Brush = this.brushBlack;
                this.Graphics.TextFormat = this.textFormatTrackList;
                this.Graphics.Text = trackList.Name;
                this.Graphics.DrawText(15, y, clientWidth - 15,
                    ManifestTree.LineSpacing);

                this.Graphics.StrokeStyle = this.strokeStyle;
                // The dashed trunk runs from the middle of the header row down one row per track
                // and ends at the last track's connector. For example, 3 tracks give a line from y
                // + 13.5 to y + 88.5.
                float lineBottom = y + 13.5f + (ManifestTree.LineSpacing *
                    trackList.Count);
                this.Graphics.DrawLine(4.5f, y + 13.5f, 4.5f, lineBottom);
                // The stroke style is cleared so later strokes, such as the arrowheads, are drawn
                // solid.
                this.Graphics.StrokeStyle = null;

                y += ManifestTree.LineSpacing;

                // Draw the track items.
                foreach (string trackId in trackList)
                {
                    Track track = this.manifest.Tracks.Find(trackId);

                    this.Graphics.Brush = this.brushTrack;
                    this.Graphics.Text = track.Name;
                    // A track is highlighted only when both its track ID and its list ID match, so
                    // the same track under another list stays plain.
                    this.Graphics.TextFormat =
                        trackId == this.SelectedTrackId &&
                        trackList.Id == this.SelectedTrackListId ?
                        this.textFormatTrackSelection :
                        this.textFormatTrack;
                    this.Graphics.DrawText(ManifestTree.LineSpacing, y,
                        clientWidth - ManifestTree.LineSpacing,
                        ManifestTree.LineSpacing);

                    this.Graphics.Brush = this.brushBlack;
                    this.Graphics.StrokeStyle = this.strokeStyle;
                    // A dashed branch runs from the trunk to x 20, and the two solid strokes after
                    // it form a right-pointing arrowhead.
                    this.Graphics.DrawLine(4.5f, y + 13.5f, 20, y + 13.5f);
                    this.Graphics.StrokeStyle = null;

                    this.Graphics.DrawLine(20, y + 13.5f, 17, y + 11.5f);
                    this.Graphics.DrawLine(20, y + 13.5f, 17, y + 15.5f);

                    y += ManifestTree.LineSpacing;
                }
            });
        }

        #endregion
    }
}
