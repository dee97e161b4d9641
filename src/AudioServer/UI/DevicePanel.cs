/*
 * Draws one device's panel, a 575×575 rounded card whose content depends on the device's
 * connection, which is looked up by DeviceId on each layout and render. With no connection, or a
 * closed one, it shows a not-connected message and a Forget link. While the connection is
 * initializing or transferring it shows centred status text, with a progress bar during transfer.
 * Otherwise it shows labelled status values, a track progress bar, Stop, Pause and Resume buttons
 * and the manifest tree. OnLayout places the child widgets and sets their visibility and
 * touchability, and the render methods draw at fixed offsets that must stay in step with those
 * bounds.
 */
namespace Com.VelneLia.AudioServer.UI
{
  #region Using Directives

  using System;
  using System.Drawing;
  using System.Globalization;
  using System.Windows.Forms;
  using Com.VelneLia.AudioServer.Data;
  using Com.VelneLia.AudioServer.IO;
  using Com.VelneLia.AudioServer.Net;
  using Com.VelneLia.AudioServer.Properties;
  using SlimDX.Direct2D;
  using SlimDX.DirectWrite;

  #endregion

  internal class DevicePanel : Widget
  {
    #region Constants

    /// <summary>
    /// Corner radius shared by the background fill and the border, so both follow the same rounded
    /// outline.
    /// </summary>
    private const float Radius = 10f;
    /// <summary>
    /// Border width; PanelStrokeBounds insets by half of it so the stroke, which is centred on its
    /// path, stays inside the panel.
    /// </summary>
    private const float StrokeWidth = 2f;

    #endregion

    #region Fields

    /// <summary>
    /// Created once in the constructor and reused on every render.
    /// </summary>
    private readonly SlimDX.Direct2D.Bitmap bitmapActivityIndicator;
    private readonly SlimDX.Direct2D.Bitmap bitmapPause;
    private readonly SlimDX.Direct2D.Bitmap bitmapResume;
    private readonly SlimDX.Direct2D.Bitmap bitmapStop;
    private readonly SlimDX.Direct2D.Bitmap bitmapWarning;
    private readonly SlimDX.Direct2D.SolidColorBrush brushBlack;
    private readonly SlimDX.Direct2D.SolidColorBrush brushLink;
    private readonly SlimDX.Direct2D.SolidColorBrush brushPanelBorder;
    private readonly SlimDX.Direct2D.LinearGradientBrush brushPanelFill;
    private readonly ManifestTree manifestTree;
    private readonly ProgressBar progressBar;
    private readonly TextFormat textFormatLabel;
    private readonly TextFormat textFormatLink;
    private readonly TextFormat textFormatTitle;
    private readonly TextFormat textFormatValue;
    private readonly Widget widgetForget;
    private readonly Widget widgetPause;
    private readonly Widget widgetResume;
    private readonly Widget widgetStop;
    private readonly Widget widgetTitle;

    #endregion

    #region Constructors

    public DevicePanel(SlimDX.Direct2D.RenderTarget target, string deviceId)
      : base(target)
    {
      // Any failure after the base constructor has run disposes the partly built panel before
      // rethrowing.
      try
      {
        if (null == deviceId)
        {
          throw new ArgumentNullException("deviceId");
        }

        // A non-null ID can still be rejected here, and that case is reported as an
        // AudioServerException rather than as an argument error.
        if (!Device.IsValidId(deviceId))
        {
          throw new AudioServerException(string.Empty +
            "The specified device ID '" + deviceId + "' is invalid.");
        }

        DeviceId = deviceId;
        IsClipped = true;
        IsShadowCasted = true;
        Size = new SizeF(575f, 575f);
        bitmapActivityIndicator = ManageBitmap(Resources.ActivityIndicatorBlack);
        bitmapPause = ManageBitmap(Resources.Pause);
        bitmapResume = ManageBitmap(Resources.Resume);
        bitmapStop = ManageBitmap(Resources.Stop);
        bitmapWarning = ManageBitmap(Resources.Warning);
        brushBlack = ManageBrush(32, 32, 32);
        brushLink = ManageBrush(0, 82, 156);
        brushPanelBorder = ManageBrush(32, 32, 32);
        textFormatLabel = ManageFormat(18f);
        textFormatLink = ManageFormat(18f, FontWeight.Regular, SlimDX.DirectWrite.FontStyle.Italic);
        textFormatLink.TextAlignment = TextAlignment.Center;
        textFormatTitle = ManageFormat(32f, FontWeight.Bold);
        textFormatValue = ManageFormat(18f, FontWeight.Bold);
        // Gradient stops at 0, 0.2, 0.8 and 1 give grey ends and a white band between 20% and 80%
        // of the gradient's length; OnRenderBackground stretches that length from the top-left to
        // the bottom-left corner.
        var builder = new BrushBuilder();
        builder.Add(0f, 226, 226, 226);
        builder.Add(0.2f, 255, 255, 255);
        builder.Add(0.8f, 255, 255, 255);
        builder.Add(1f, 226, 226, 226);
        brushPanelFill = Manage(builder.ToBrush(target));
        progressBar = Add(new ProgressBar(target));
        widgetTitle = Add(new Widget(target));
        widgetTitle.IsTouchEnabled = true;
        widgetTitle.Render += OnRenderTitleWidget;
        // Tapping the title opens the change-ID dialog, but OnLayout enables touch on the title
        // only while playback is stopped or unknown.
        widgetTitle.TouchDown += (sender, e) => ShowChangeDeviceIdDialog();
        widgetForget = Add(new Widget(target));
        widgetForget.IsTouchEnabled = true;
        widgetForget.Render += OnRenderForgetWidget;
        widgetForget.TouchDown += (sender, e) => Program.RemoveDevice(DeviceId);
        widgetStop = Add(new Widget(target));
        widgetStop.Render += OnRenderStopWidget;
        // Each button looks the connection up again when tapped, because it may have closed or
        // been removed since the last layout; if none is found, the tap does nothing.
        widgetStop.TouchDown += (sender, e) =>
        {
          var connection = Program.Connections.Find(DeviceId);

          if (null == connection)
          {
            return;
          }

          connection.BeginTransaction(new StopTransaction());
        };
        widgetPause = Add(new Widget(target));
        widgetPause.Render += OnRenderPauseWidget;
        widgetPause.TouchDown += (sender, e) =>
        {
          var connection = Program.Connections.Find(DeviceId);

          if (null == connection)
          {
            return;
          }

          connection.BeginTransaction(new PauseTransaction());
        };
        widgetResume = Add(new Widget(target));
        widgetResume.Render += OnRenderResumeWidget;
        widgetResume.TouchDown += (sender, e) =>
        {
          var connection = Program.Connections.Find(DeviceId);

          if (null == connection)
          {
            return;
          }

          connection.BeginTransaction(new PauseTransaction());
        };
        manifestTree = Add(new ManifestTree(target, deviceId));
        
        // Measures the link text with the link format and sizes the Forget widget to the measured
        // text plus 20 units of width and 5 of height.
        using (Graphics.CreateBookmark())
        {
          Graphics.TextFormat = textFormatLink;
          Graphics.Text = "Forget this device.";

          var textMetrics = Graphics.MeasureText();

          widgetForget.Size = new SizeF
          {
            Width = textMetrics.Width + 20f,
            Height = textMetrics.Height + 5f
          };
        }
      }
      catch
      {
        Dispose();
        throw;
      }
    }

    #endregion

    #region Properties

    public string DeviceId
    {
      get;
      private set;
    }

    /// <summary>
    /// Formats the battery value with a trailing percent sign, so 80 becomes "80 %"; the result is
    /// empty when there is no connection or no status yet.
    /// </summary>
    private string BatteryLevel
    {
      get
      {
        var connection = Program.Connections.Find(DeviceId);

        if ((null != connection) && connection.IsStatusAvailable)
        {
          return string.Format(
            CultureInfo.CurrentCulture, "{0} %", connection.Status.Battery);
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Centred horizontally, 40 units above the bottom edge; for example, a 575-wide panel and a
    /// 120-wide widget give X = 227.5 and Y = 535.
    /// </summary>
    private RectangleF ForgetBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = 0.5f * (Width - widgetForget.Width);
        bounds.Y = Height - 40;
        bounds.Width = widgetForget.Width;
        bounds.Height = widgetForget.Height;
        return bounds;
      }
    }

    /// <summary>
    /// Fills the panel below Y 335 with 20-unit margins; at 575×575 this is 535 wide and 220 tall.
    /// </summary>
    private RectangleF ManifestTreeBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = 20f;
        bounds.Y = 335f;
        bounds.Width = Width - 40f;
        bounds.Height = Height - 355f;
        return bounds;
      }
    }

    /// <summary>
    /// Inset by half the stroke width on every side, so at 575×575 the rectangle is (1, 1, 573,
    /// 573).
    /// </summary>
    private RectangleF PanelStrokeBounds
    {
      get
      {
        var rectangle = new RectangleF();
        rectangle.X = 0.5f * StrokeWidth;
        rectangle.Y = 0.5f * StrokeWidth;
        rectangle.Width = Width - StrokeWidth;
        rectangle.Height = Height - StrokeWidth;
        return rectangle;
      }
    }

    /// <summary>
    /// Stop, Pause and Resume share row Y 260 and are anchored to the right edge; at width 575,
    /// Stop spans 369–404, Pause 430–480 and Resume 490–555.
    /// </summary>
    private RectangleF PauseBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = Width - 145f;
        bounds.Y = 260f;
        bounds.Width = 50f;
        bounds.Height = 40f;
        return bounds;
      }
    }

    private RectangleF ResumeBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = Width - 85f;
        bounds.Y = 260f;
        bounds.Width = 65f;
        bounds.Height = 40f;
        return bounds;
      }
    }

    private RectangleF StopBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = Width - 206f;
        bounds.Y = 260f;
        bounds.Width = 35f;
        bounds.Height = 40f;
        return bounds;
      }
    }

    /// <summary>
    /// Leaves 55 units free at the right of the title row, where OnRenderForeground draws the
    /// activity indicator.
    /// </summary>
    private RectangleF TitleBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = 20f;
        bounds.Y = 14f;
        bounds.Width = Width - 75f;
        bounds.Height = 35f;
        return bounds;
      }
    }

    /// <summary>
    /// Track progress sits at Y 245, above the button row at 260 and the divider at 317.
    /// </summary>
    private RectangleF TrackProgressBarBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = 20f;
        bounds.Y = 245f;
        bounds.Width = Width - 40f;
        bounds.Height = ProgressBar.DefaultHeight;
        return bounds;
      }
    }

    /// <summary>
    /// Transfer progress is placed 20 units below the vertical centre, just under the centred
    /// "Uploading audio..." text.
    /// </summary>
    private RectangleF TransferProgressBarBounds
    {
      get
      {
        RectangleF bounds = new RectangleF();
        bounds.X = 20f;
        bounds.Y = 20f + 0.5f * Height;
        bounds.Width = Width - 40f;
        bounds.Height = ProgressBar.DefaultHeight;
        return bounds;
      }
    }

    private string VolumeLevel
    {
      get
      {
        var connection = Program.Connections.Find(DeviceId);

        if ((null != connection) && connection.IsStatusAvailable)
        {
          return string.Format(
            CultureInfo.CurrentCulture, "{0} %", connection.Status.Volume);
        }

        return string.Empty;
      }
    }

    #endregion

    #region Methods

    protected override void OnLayout()
    {
      base.OnLayout();
      widgetTitle.Bounds = TitleBounds;
      widgetForget.Bounds = ForgetBounds;
      widgetStop.Bounds = StopBounds;
      widgetPause.Bounds = PauseBounds;
      widgetResume.Bounds = ResumeBounds;
      manifestTree.Bounds = ManifestTreeBounds;
      // Title touch is switched off on every layout and turned back on only in the stopped or
      // unknown case below.
      widgetTitle.IsTouchEnabled = false;

      var connection = Program.Connections.Find(DeviceId);

      // These four branches mirror those in OnRender, so the visible widgets match the text drawn
      // for the same state.
      if ((null == connection) || (ConnectionState.Closed == connection.State))
      {
        progressBar.IsVisible = false;
        widgetForget.IsVisible = true;
        widgetStop.IsVisible = false;
        widgetPause.IsVisible = false;
        widgetResume.IsVisible = false;
        manifestTree.IsVisible = false;
      }
      else if (ConnectionState.Initializing == connection.State)
      {
        progressBar.IsVisible = false;
        widgetForget.IsVisible = false;
        widgetStop.IsVisible = false;
        widgetPause.IsVisible = false;
        widgetResume.IsVisible = false;
        manifestTree.IsVisible = false;
      }
      else if (ConnectionState.Transfer == connection.State)
      {
        progressBar.Bounds = TransferProgressBarBounds;
        progressBar.Percent = connection.TransferProgress;
        progressBar.IsVisible = true;
        widgetForget.IsVisible = false;
        widgetStop.IsVisible = false;
        widgetPause.IsVisible = false;
        widgetResume.IsVisible = false;
        manifestTree.IsVisible = false;
      }
      else
      {
        progressBar.Bounds = TrackProgressBarBounds;
        progressBar.Percent = connection.TrackProgress;
        progressBar.IsVisible = true;
        widgetForget.IsVisible = false;
        widgetStop.IsVisible = true;
        widgetPause.IsVisible = true;
        widgetResume.IsVisible = true;
        manifestTree.IsVisible = true;

        // Without a status the buttons stay visible but untouchable, which RenderLink shows at 25%
        // opacity.
        if (!connection.IsStatusAvailable)
        {
          widgetStop.IsTouchEnabled = false;
          widgetPause.IsTouchEnabled = false;
          widgetResume.IsTouchEnabled = false;
        }
        else
        {
          switch (connection.Status.State)
          {
            case PlaybackState.Paused:
              // Buttons are also disabled while a transaction is processing, so taps are ignored
              // until it finishes.
              widgetStop.IsTouchEnabled = !connection.IsTransactionProcessing;
              widgetPause.IsTouchEnabled = false;
              widgetResume.IsTouchEnabled = !connection.IsTransactionProcessing;
              break;

            case PlaybackState.Unknown:
            case PlaybackState.Stopped:
              widgetStop.IsTouchEnabled = false;
              widgetPause.IsTouchEnabled = false;
              widgetResume.IsTouchEnabled = false;
              widgetTitle.IsTouchEnabled = true;
              break;

            case PlaybackState.Playing:
              widgetStop.IsTouchEnabled = !connection.IsTransactionProcessing;
              widgetPause.IsTouchEnabled = !connection.IsTransactionProcessing;
              widgetResume.IsTouchEnabled = false;
              break;

            // Any other playback state leaves the button touch flags as the previous layout set
            // them.
            default:
              break;
          }
        }
      }
    }

    protected override void OnRender()
    {
      base.OnRender();
      var connection = Program.Connections.Find(DeviceId);

      if ((null == connection) || (ConnectionState.Closed == connection.State))
      {
        RenderClosed();
      }
      else if (ConnectionState.Initializing == connection.State)
      {
        RenderInitializing();
      }
      else if (ConnectionState.Transfer == connection.State)
      {
        RenderTransfer();
      }
      else
      {
        RenderConnection(connection);
      }
    }

    protected override void OnRenderBackground()
    {
      base.OnRenderBackground();
      // The gradient runs vertically from the top-left corner to ClientBottomLeft, so its grey and
      // white bands lie horizontally across the panel.
      brushPanelFill.StartPoint = PointF.Empty;
      brushPanelFill.EndPoint = ClientBottomLeft;
      Graphics.Brush = brushPanelFill;
      Graphics.FillRoundedRectangle(Radius, PanelStrokeBounds);
    }

    protected override void OnRenderForeground()
    {
      base.OnRenderForeground();
      Graphics.StrokeWidth = StrokeWidth;
      Graphics.Brush = brushPanelBorder;
      Graphics.DrawRoundedRectangle(Radius, PanelStrokeBounds);
      var connection = Program.Connections.Find(DeviceId);

      if (null == connection)
      {
        return;
      }

      // Render an activity indicator if a transaction on the device is in
      // progress.
      if (connection.IsTransactionSpinning)
      {
        // The indicator is centred 16 units plus half its size from the top-right corner; for
        // example, a 24×24 bitmap is centred at (Width − 28, 28).
        var size = bitmapActivityIndicator.Size;
        var location = new PointF(
          Width - 16f - 0.5f * size.Width,
          16f + 0.5f * size.Height);
        // The pivot is converted to absolute coordinates by adding the panel's AbsoluteBounds
        // location, because the rotation is applied to the render target's transform.
        var absoluteLocation = AbsoluteBounds.Location;
        absoluteLocation.X += location.X;
        absoluteLocation.Y += location.Y;
        var transform = Graphics.Target.Transform;
        // The angle in degrees is 180 times the seconds since the transaction started, so the
        // bitmap turns half a revolution per second; after 2.5 s it has turned 450°.
        float angle = (float)(DateTime.Now - connection.TransactionTime).TotalSeconds;
        Graphics.Target.Transform *=
          SlimDX.Matrix3x2.Rotation(angle * 180f, absoluteLocation);
        {
          var destination = new PointF
          {
            X = location.X - 0.5f * size.Width,
            Y = location.Y - 0.5f * size.Height
          };

          Graphics.Bitmap = bitmapActivityIndicator;
          Graphics.DrawBitmap(destination);
          Graphics.Bitmap = null;
          // Restoring the saved transform keeps later drawing in this frame from being rotated.
          Graphics.Target.Transform = transform;
        }
      }

      if (ConnectionState.Ready == connection.State)
      {
        // Divider at Y 317, between the controls above and the manifest tree that starts at 335,
        // drawn only when the connection is Ready.
        Graphics.DrawLine(1f, 317f, Width - 1f, 317f);
      }
    }

    /// <summary>
    /// Draws into the child widget's own Graphics, centred in its client area.
    /// </summary>
    private void OnRenderForgetWidget(object sender, EventArgs e)
    {
      Graphics2D graphics = widgetForget.Graphics;
      graphics.Brush = brushLink;
      graphics.Brush.Opacity = 1f;
      graphics.Text = "Forget this device";
      graphics.TextFormat = textFormatLink;
      graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      graphics.TextFormat.TextAlignment = TextAlignment.Center;
      graphics.DrawText(widgetForget.ClientBounds);
    }

    private void OnRenderPauseWidget(object sender, EventArgs e)
    {
      RenderLink((Widget)sender, bitmapPause, "Pause");
    }

    private void OnRenderResumeWidget(object sender, EventArgs e)
    {
      RenderLink((Widget)sender, bitmapResume, "Resume");
    }

    private void OnRenderStopWidget(object sender, EventArgs e)
    {
      RenderLink((Widget)sender, bitmapStop, "Stop");
    }

    private void OnRenderTitleWidget(object sender, EventArgs e)
    {
      Graphics2D graphics = widgetTitle.Graphics;
      graphics.Brush = brushBlack;
      graphics.Brush.Opacity = 1f;
      graphics.Text = "Device " + DeviceId;
      graphics.TextFormat = textFormatTitle;
      graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      graphics.TextFormat.TextAlignment = TextAlignment.Leading;
      graphics.DrawText(widgetTitle.ClientBounds);
    }

    private void RenderCenteredText(string text)
    {
      Graphics.Brush = brushBlack;
      Graphics.Brush.Opacity = 1f;
      Graphics.Text = text;
      Graphics.TextFormat = textFormatLabel;
      Graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      Graphics.TextFormat.TextAlignment = TextAlignment.Center;
      Graphics.DrawText(ClientBounds);
    }

    private void RenderClosed()
    {
      RenderCenteredText(string.Empty +
        "Device " + DeviceId + " is not connected.");
    }

    private void RenderConnection(Connection connection)
    {
      // Labels are drawn in every connected state; values follow only when a status is available.
      RenderLabel(55, "Currently Playing:");
      RenderLabel(115, "Battery Level:");
      RenderLabel(140, "Volume Level:");
      RenderLabel(175, "Time Remaining:");
      RenderLabel(200, "Time Elapsed:");

      // Warning icons can appear beside the battery and volume rows even when no status values are
      // drawn.
      if (connection.IsBatteryWarning)
      {
        RenderWarning(115);
      }

      if (connection.IsVolumeWarning)
      {
        RenderWarning(140);
      }

      if (connection.IsStatusAvailable)
      {
        RenderStatus(connection);
      }
    }

    private void RenderInitializing()
    {
      RenderCenteredText("Initializing device...");
    }

    private void RenderLabel(float top, string text)
    {
      Graphics.Brush = brushBlack;
      Graphics.Brush.Opacity = 1f;
      Graphics.Text = text;
      Graphics.TextFormat = textFormatLabel;
      Graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      Graphics.TextFormat.TextAlignment = TextAlignment.Leading;
      Graphics.DrawText(20f, top, 140f, 25f);
    }

    /// <summary>
    /// Draws the icon centred horizontally against the widget's bottom edge and the label in the
    /// top 20 units; for Stop's 35×40 widget, a 24-unit icon lands at (5.5, 16).
    /// </summary>
    private void RenderLink(Widget widget, SlimDX.Direct2D.Bitmap bitmap, string text)
    {
      Graphics2D graphics = widget.Graphics;
      // Normally 100% opacity if touchable.
      float opacity = widget.IsTouchEnabled ? 1f : 0.25f;
      graphics.Bitmap = bitmap;
      graphics.BitmapOpacity = opacity;
      graphics.DrawBitmap(
        0.5f * (widget.Width - bitmap.Size.Width),
        widget.Height - bitmap.Size.Height);
      graphics.Brush = brushLink;
      graphics.Brush.Opacity = opacity;
      graphics.Text = text;
      graphics.TextFormat = textFormatLink;
      graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      graphics.TextFormat.TextAlignment = TextAlignment.Center;
      graphics.DrawText(0f, 0f, widget.Width, 20f);
    }

    private void RenderStatus(Connection connection)
    {
      RenderValue(115, BatteryLevel);
      RenderValue(140, VolumeLevel);

      switch (connection.Status.State)
      {
        case PlaybackState.Paused:
        case PlaybackState.Playing:
          // When the current track list holds more than one track, its name goes on the first line
          // and the track name on the second; otherwise only the track name is shown.
          string trackListId = connection.Status.TrackListId;
          // The list is looked up in the saved manifest, and a list that is not found is treated
          // like a single-track list.
          TrackList trackList = Program.Settings.Manifest.TrackLists.Find(trackListId);

          if (null != trackList && trackList.Count > 1)
          {
            RenderValue(55, connection.TrackListName);
            RenderValue(80, connection.TrackName);
          }
          else
          {
            RenderValue(55, connection.TrackName);
          }

          RenderValue(175, connection.RemainingText);
          RenderValue(200, connection.ElapsedText);
          break;

        case PlaybackState.Unknown:
        case PlaybackState.Stopped:
          RenderValue(55, "Choose a track from the list below.");
          RenderValue(80, "Stopped");
          break;

        default:
          break;
      }
    }

    private void RenderTransfer()
    {
      RenderCenteredText("Uploading audio...");
    }

    /// <summary>
    /// Values start at X 165, to the right of the 140-wide labels at X 20 and the warning icon at X
    /// 145.
    /// </summary>
    private void RenderValue(int top, string text)
    {
      Graphics.Brush = brushBlack;
      Graphics.Brush.Opacity = 1f;
      Graphics.Text = text;
      Graphics.TextFormat = textFormatValue;
      Graphics.TextFormat.ParagraphAlignment = ParagraphAlignment.Center;
      Graphics.TextFormat.TextAlignment = TextAlignment.Leading;
      Graphics.DrawText(165f, top, Width - 185f, 25f);
    }

    private void RenderWarning(float top)
    {
      Graphics.Bitmap = bitmapWarning;
      Graphics.BitmapOpacity = 1f;
      // Drawn 5 units below the row top, between the label and value columns.
      Graphics.DrawBitmap(145f, top + 5f);
    }

    /// <summary>
    /// Once the dialog is confirmed, a ResetDeviceTransaction carrying the new ID is started, and
    /// its callback closes the connection and removes the device under its old ID. Cancelling the
    /// dialog, or having no connection, changes nothing.
    /// </summary>
    private void ShowChangeDeviceIdDialog()
    {
      using (var changeWindow = new ChangeDeviceForm(DeviceId))
      {
        if (DialogResult.OK != changeWindow.ShowDialog())
        {
          return;
        }

        var connection = Program.Connections.Find(DeviceId);

        if (null == connection)
        {
          return;
        }

        using (var transaction = new ResetDeviceTransaction(changeWindow.NewDeviceId))
        {
          connection.BeginTransaction(transaction, t =>
          {
            connection.Close();
            Program.RemoveDevice(DeviceId);
          });
        }
      }
    }

    #endregion
  }
}
