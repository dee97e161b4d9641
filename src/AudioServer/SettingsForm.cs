/*
 * Dialog that edits track lists as a tree, with lists as top-level nodes and tracks as their
 * children. The constructor loads the current settings into the tree. The links, shortcuts and
 * file drops change only the tree and two pending records: audio bytes held on newly added track
 * nodes and the deletions list. Nothing reaches disk until OK, which rebuilds the settings XML
 * from the tree, writes new audio files and deletes removed ones; Cancel drops all of it.
 * UpdateEnabledStates runs after each change so every action is enabled only when its selection
 * precondition holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Com.VelneLia.AudioServer
{
  class SettingsForm: Form
  {
    public SettingsForm()
    {
      InitializeComponent();
      // If loading fails with an AudioServerException, it is swallowed, settings stays null and
      // the dialog opens with an empty tree.
      try
      {
        settings = new Data.Settings();
      }
      catch(AudioServerException)
      {
      }
      if (settings != null)
      {
        Data.Manifest manifest = settings.Manifest;
        foreach (Data.TrackList trackList in manifest.TrackLists)
        {
          TrackListNode trackListNode = new TrackListNode() { Text = trackList.Name, Id = trackList.Id };
          treeView.Nodes.Add(trackListNode);
          // A track list yields track IDs, and each one is resolved through the manifest's track
          // table to get its name and extension. Tracks loaded here get no AudioBytes, which marks
          // them as already on disk.
          foreach (string trackId in trackList)
          {
            Data.Track track = manifest.Tracks.Find(trackId);
            trackListNode.Nodes.Add(new TrackNode() { Extension = track.Extension, Id = track.Id, Text = track.Name });
          }
          trackListNode.Expand();
        }
      }
      UpdateEnabledStates();
    }

    bool IsSelected
    {
      get
      {
        return null != SelectedNode;
      }
    }

    bool IsTrackSelected
    {
      get
      {
        return IsSelected && SelectedNode.GetType() == typeof(TrackNode);
      }
    }

    TreeNode SelectedNode
    {
      get
      {
        return treeView.SelectedNode;
      }
    }

    void AcceptButton_Click(object sender, EventArgs e)
    {
      Visible = false;
      XmlDocument document = new XmlDocument();
      XmlElement settingsElement = Data.Xml.AppendElement(document, "Settings");
      XmlElement manifestElement = Data.Xml.AppendElement(settingsElement, "Manifest");
      Data.Xml.AppendAttribute(manifestElement, "Id", Guid.NewGuid().ToString());
      // Every track is written as a Track element directly under the manifest, once per list that
      // holds it, before any list; the lists then refer to tracks by Id only.
      foreach (TrackListNode trackListNode in treeView.Nodes)
      {
        foreach (TrackNode trackNode in trackListNode.Nodes)
        {
          XmlElement trackElement = Data.Xml.AppendElement(manifestElement, "Track");
          Data.Xml.AppendAttribute(trackElement, "Id", trackNode.Id);
          Data.Xml.AppendAttribute(trackElement, "Extension", trackNode.Extension);
          Data.Xml.AppendAttribute(trackElement, "Name", trackNode.Text);
        }
      }
      foreach (TrackListNode trackListNode in treeView.Nodes)
      {
        XmlElement trackListElement = Data.Xml.AppendElement(manifestElement, "TrackList");
        Data.Xml.AppendAttribute(trackListElement, "Id", trackListNode.Id);
        Data.Xml.AppendAttribute(trackListElement, "Name", trackListNode.Text);
        foreach (TrackNode trackNode in trackListNode.Nodes)
        {
          XmlElement trackElement = Data.Xml.AppendElement(trackListElement, "Track");
          Data.Xml.AppendAttribute(trackElement, "Id", trackNode.Id);
        }
      }

      // Devices are not edited here. They are copied from the loaded settings, or an empty Devices
      // element is written when none were loaded.
      if (settings != null && settings.Devices != null)
        settings.Devices.WriteTo(Data.Xml.AppendElement(settingsElement, "Devices"));
      else
        Data.Xml.AppendElement(settingsElement, "Devices");

      if (!Directory.Exists(Data.Settings.TracksDirectory))
        Directory.CreateDirectory(Data.Settings.TracksDirectory);

      string xml = Data.Xml.Format(document);
      File.WriteAllText(Data.Settings.SettingsPath, xml);
      // Only tracks added in this session carry AudioBytes, so only their files are written.
      foreach (TrackListNode trackListNode in treeView.Nodes)
      {
        foreach (TrackNode trackNode in trackListNode.Nodes)
        {
          if (trackNode.AudioBytes != null)
          {
            string path = Data.Settings.GetTrackPath(trackNode.Id, trackNode.Extension);
            File.WriteAllBytes(path, trackNode.AudioBytes);
          }
        }
      }
      // Removed tracks' files are deleted only after the new XML is written, so nothing leaves
      // disk unless the dialog is accepted.
      foreach (TrackNode deletion in deletions)
      {
        string path = Data.Settings.GetTrackPath(deletion.Id, deletion.Extension);
        File.Delete(path);
      }
      Close();
    }

    /// <summary>
    /// Needs a selected node, because treeNode is dereferenced; Add Audio is enabled, and drops are
    /// allowed, only while one is. Files go into the selected list, or into the list holding the
    /// selected track. Each gets a fresh GUID Id, and its bytes stay in memory until OK.
    /// </summary>
    void Add(IEnumerable<string> paths)
    {
      TreeNode treeNode = IsTrackSelected ? SelectedNode.Parent : SelectedNode;
      TreeNode lastTrackNode = null;
      foreach (string path in paths)
      {
        TrackNode trackNode = new TrackNode()
        {
          AudioBytes = File.ReadAllBytes(path),
          Extension = Path.GetExtension(path),
          Id = Guid.NewGuid().ToString(),
          Text = Path.GetFileNameWithoutExtension(path)
        };
        lastTrackNode = trackNode;
        treeNode.Nodes.Add(trackNode);
      }
      // With an empty path list nothing is selected or refreshed.
      if (null != lastTrackNode)
      {
        treeNode.Expand();
        lastTrackNode.EnsureVisible();
        treeView.SelectedNode = lastTrackNode;
        UpdateEnabledStates();
      }
    }

    void AddAudioLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (DialogResult.OK == openFileDialog.ShowDialog(this))
        Add(openFileDialog.FileNames);
    }

    void AddCategoryLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      TrackListNode trackListNode = new TrackListNode() { Id = Guid.NewGuid().ToString(), Text = "New Category" };
      TreeNode selectedNode = treeView.SelectedNode;
      if (null == selectedNode)
        treeView.Nodes.Add(trackListNode);
      else
      {
        // A new list goes right after the selected list, or after the list owning the selected
        // track; with nothing selected it is appended.
        if (selectedNode.GetType() == typeof(TrackNode))
          selectedNode = selectedNode.Parent;
        treeView.Nodes.Insert(selectedNode.Index + 1, trackListNode);
      }
      trackListNode.EnsureVisible();
      trackListNode.Expand();
      treeView.SelectedNode = trackListNode;
      trackListNode.BeginEdit();
      UpdateEnabledStates();
    }

    void CancelButton_Click(object sender, EventArgs e)
    {
      Close();
    }

    void Delete()
    {
      string items = IsTrackSelected ? "audio file" : "lesson category";
      string message = string.Empty + "Are you sure you want to delete the " + items + ", \"" + SelectedNode.Text + "\"?";
      DialogResult result = MessageBox.Show(this, message, "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
      if (result == DialogResult.Yes)
      {
        // Only tracks without AudioBytes have files on disk, so only they are queued; a track
        // added this session just disappears with its node. Deleting a list queues each of its
        // saved tracks the same way.
        if (IsTrackSelected)
        {
          TrackNode node = (TrackNode) SelectedNode;
          if(null == node.AudioBytes)
            deletions.Add(node);
        }
        else
        {
          foreach (TrackNode node in SelectedNode.Nodes)
          {
            if (null == node.AudioBytes)
              deletions.Add(node);
          }
        }
        SelectedNode.Remove();
        UpdateEnabledStates();
      }
    }

    void DeleteLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Delete();
    }

    /// <summary>
    /// Removes the node and reinserts it one place later among its siblings. Move Down is disabled
    /// at the last position, so index + 1 stays in range.
    /// </summary>
    void MoveDown()
    {
      TreeNode node = SelectedNode;
      int index = node.Index;

      if (IsTrackSelected)
      {
        TreeNode parent =node.Parent;
        node.Remove();
        parent.Nodes.Insert(index + 1, node);
      }
      else
      {
        node.Remove();
        treeView.Nodes.Insert(index + 1, node);
      }
      node.EnsureVisible();
      treeView.SelectedNode = node;
      UpdateEnabledStates();
    }

    void MoveDownLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      MoveDown();
    }

    /// <summary>
    /// Move Up is enabled only when the index is above 0, so index - 1 is never negative.
    /// </summary>
    void MoveUp()
    {
      TreeNode node = SelectedNode;
      int index = node.Index;

      if (IsTrackSelected)
      {
        TreeNode parent = node.Parent;
        node.Remove();
        parent.Nodes.Insert(index - 1, node);
      }
      else
      {
        node.Remove();
        treeView.Nodes.Insert(index - 1, node);
      }
      node.EnsureVisible();
      treeView.SelectedNode = node;
      UpdateEnabledStates();
    }

    void MoveUpLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      MoveUp();
    }

    void Rename()
    {
      treeView.SelectedNode.BeginEdit();
    }

    void RenameLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Rename();
    }

    /// <summary>
    /// A null label cancels the edit. A blank or whitespace-only label is also cancelled, and the
    /// node is renamed Untitled.
    /// </summary>
    void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      if (null == e.Label)
        e.CancelEdit = true;
      else if (0 == e.Label.Trim().Length)
      {
        e.CancelEdit = true;
        SelectedNode.Text = "Untitled";
        SelectedNode.EnsureVisible();
      }
      UpdateEnabledStates();
    }

    void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
      UpdateEnabledStates();
    }

    void TreeView_Click(object sender, EventArgs e)
    {
      UpdateEnabledStates();
    }

    void TreeView_DragDrop(object sender, DragEventArgs e)
    {
      string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
      Add(files);
    }

    /// <summary>
    /// Copy is offered only for dropped files and only while Add Audio is enabled, which keeps
    /// Add's selection precondition for drops.
    /// </summary>
    void TreeView_DragOver(object sender, DragEventArgs e)
    {
      e.Effect = addAudioLabel.Enabled && e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    void TreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
    {
      Font font = e.Node.NodeFont ?? e.Node.TreeView.Font;
      Size size = TextRenderer.MeasureText(e.Node.Text, font);
      Rectangle rectangle = new Rectangle(e.Bounds.X - 1, e.Bounds.Y, size.Width + 2, e.Bounds.Height);
      Color color = e.Node.ForeColor == Color.Empty ? e.Node.TreeView.ForeColor : e.Node.ForeColor;
      // A selected node whose state is not exactly Selected gets a hand-filled highlight. The
      // rectangle starts one pixel left and is two wider than the text: text 60 wide gives a
      // 62-wide fill.
      if (e.Node.IsSelected && e.State != TreeNodeStates.Selected)
      {
        e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Highlight, rectangle);
        color = SystemColors.HighlightText;
      }
      else if ((e.State & TreeNodeStates.Focused) != 0)
        color = SystemColors.HighlightText;
      TextRenderer.DrawText(e.Graphics, e.Node.Text, font, rectangle, color);
    }

    void TreeView_KeyDown(object sender, KeyEventArgs e)
    {
      // Each shortcut fires only when its link is enabled, so it shares that link's preconditions.
      if (Keys.None == e.Modifiers && e.KeyCode == Keys.F2 && renameLabel.Enabled)
        Rename();
      else if (Keys.None == e.Modifiers && e.KeyCode == Keys.Delete && deleteLabel.Enabled)
        Delete();
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Up && moveUpLabel.Enabled)
        MoveUp();
      else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Down && moveDownLabel.Enabled)
        MoveDown();
    }

    /// <summary>
    /// Move bounds come from the sibling count. For a track at index 2 in a list of 3, Move Up is
    /// enabled (2 &gt; 0) and Move Down is not (2 &lt; 2 is false).
    /// </summary>
    void UpdateEnabledStates()
    {
      addAudioLabel.Enabled = IsSelected;
      if (IsSelected)
      {
        int count = IsTrackSelected ? SelectedNode.Parent.Nodes.Count : treeView.Nodes.Count;
        moveUpLabel.Enabled = SelectedNode.Index > 0;
        moveDownLabel.Enabled = SelectedNode.Index < count - 1;
      }
      else
      {
        moveUpLabel.Enabled = false;
        moveDownLabel.Enabled = false;
      }
      renameLabel.Enabled = IsSelected;
      deleteLabel.Enabled = IsSelected;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
        components = null;
      }
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
      this.moveUpLabel = new LinkLabel();
      this.moveDownLabel = new LinkLabel();
      this.openFileDialog = new OpenFileDialog();
      this.treeView = new TreeView();
      this.renameLabel = new LinkLabel();
      this.deleteLabel = new LinkLabel();
      this.addAudioLabel = new LinkLabel();
      this.cancelButton = new Button();
      this.acceptButton = new Button();
      Label trackListsLabel = new Label();
      LinkLabel addCategoryLabel = new LinkLabel();
      SuspendLayout();
      trackListsLabel.AutoSize = true;
      trackListsLabel.Location = new Point(24, 16);
      trackListsLabel.Name = "trackListsLabel";
      trackListsLabel.Size = new Size(65, 19);
      trackListsLabel.TabIndex = 0;
      trackListsLabel.Text = "&Lessons:";
      addCategoryLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      addCategoryLabel.AutoSize = true;
      addCategoryLabel.Location = new Point(512, 40);
      addCategoryLabel.Name = "addCategoryLabel";
      addCategoryLabel.Size = new Size(96, 19);
      addCategoryLabel.TabIndex = 2;
      addCategoryLabel.TabStop = true;
      addCategoryLabel.Text = "Add Category";
      addCategoryLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(AddCategoryLabel_LinkClicked);
      moveUpLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      moveUpLabel.AutoSize = true;
      moveUpLabel.Enabled = false;
      moveUpLabel.Location = new Point(512, 96);
      moveUpLabel.Name = "moveUpLabel";
      moveUpLabel.Size = new Size(67, 19);
      moveUpLabel.TabIndex = 4;
      moveUpLabel.TabStop = true;
      moveUpLabel.Text = "Move Up";
      moveUpLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(MoveUpLabel_LinkClicked);
      moveDownLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      moveDownLabel.AutoSize = true;
      moveDownLabel.Enabled = false;
      moveDownLabel.Location = new Point(512, 120);
      moveDownLabel.Name = "moveDownLabel";
      moveDownLabel.Size = new Size(86, 19);
      moveDownLabel.TabIndex = 5;
      moveDownLabel.TabStop = true;
      moveDownLabel.Text = "Move Down";
      moveDownLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(MoveDownLabel_LinkClicked);
      openFileDialog.Filter = "Audio Files (*.mp3)|*.mp3|All Files (*.*)|*.*";
      openFileDialog.Multiselect = true;
      openFileDialog.Title = "Choose an audio file.";
      treeView.AllowDrop = true;
      treeView.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
      treeView.FullRowSelect = true;
      treeView.LabelEdit = true;
      treeView.Location = new Point(24, 40);
      treeView.Name = "treeView";
      treeView.ShowLines = false;
      treeView.Size = new Size(480, 344);
      treeView.TabIndex = 1;
      treeView.DrawNode += new DrawTreeNodeEventHandler(TreeView_DrawNode);
      treeView.AfterLabelEdit += new NodeLabelEditEventHandler(TreeView_AfterLabelEdit);
      treeView.DragDrop += new DragEventHandler(TreeView_DragDrop);
      treeView.AfterSelect += new TreeViewEventHandler(TreeView_AfterSelect);
      treeView.KeyDown += new KeyEventHandler(TreeView_KeyDown);
      treeView.DragOver += new DragEventHandler(TreeView_DragOver);
      treeView.Click += new EventHandler(TreeView_Click);
      renameLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      renameLabel.AutoSize = true;
      renameLabel.Enabled = false;
      renameLabel.Location = new Point(512, 152);
      renameLabel.Name = "renameLabel";
      renameLabel.Size = new Size(62, 19);
      renameLabel.TabIndex = 6;
      renameLabel.TabStop = true;
      renameLabel.Text = "Rename";
      renameLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(RenameLabel_LinkClicked);
      deleteLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      deleteLabel.AutoSize = true;
      deleteLabel.Enabled = false;
      deleteLabel.Location = new Point(512, 184);
      deleteLabel.Name = "deleteLabel";
      deleteLabel.Size = new Size(52, 19);
      deleteLabel.TabIndex = 7;
      deleteLabel.TabStop = true;
      deleteLabel.Text = "Delete";
      deleteLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(DeleteLabel_LinkClicked);
      addAudioLabel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
      addAudioLabel.AutoSize = true;
      addAudioLabel.Enabled = false;
      addAudioLabel.Location = new Point(512, 64);
      addAudioLabel.Name = "addAudioLabel";
      addAudioLabel.Size = new Size(75, 19);
      addAudioLabel.TabIndex = 3;
      addAudioLabel.TabStop = true;
      addAudioLabel.Text = "Add Audio";
      addAudioLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(AddAudioLabel_LinkClicked);
      cancelButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
      cancelButton.DialogResult = DialogResult.Cancel;
      cancelButton.Location = new Point(520, 400);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new Size(88, 28);
      cancelButton.TabIndex = 9;
      cancelButton.Text = "&Cancel";
      cancelButton.UseVisualStyleBackColor = true;
      cancelButton.Click += new EventHandler(CancelButton_Click);
      acceptButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
      acceptButton.Location = new Point(416, 400);
      acceptButton.Name = "acceptButton";
      acceptButton.Size = new Size(88, 28);
      acceptButton.TabIndex = 8;
      acceptButton.Text = "&OK";
      acceptButton.UseVisualStyleBackColor = true;
      acceptButton.Click += new EventHandler(AcceptButton_Click);
      AcceptButton = acceptButton;
      AllowDrop = true;
      AutoScaleDimensions = new SizeF(8F, 19F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = cancelButton;
      ClientSize = new Size(624, 442);
      Controls.Add(acceptButton);
      Controls.Add(cancelButton);
      Controls.Add(addAudioLabel);
      Controls.Add(renameLabel);
      Controls.Add(deleteLabel);
      Controls.Add(addCategoryLabel);
      Controls.Add(trackListsLabel);
      Controls.Add(treeView);
      Controls.Add(moveDownLabel);
      Controls.Add(moveUpLabel);
      Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      Icon = (Icon) resources.GetObject("$this.Icon");
      Margin = new Padding(3, 4, 3, 4);
      MinimumSize = new Size(640, 480);
      Name = "SettingsForm";
      SizeGripStyle = SizeGripStyle.Show;
      StartPosition = FormStartPosition.CenterScreen;
      Text = "Cardiac Rehab - Audio Server Settings";
      ResumeLayout(false);
      PerformLayout();
    }

    readonly Data.Settings settings;
    IContainer components;
    LinkLabel moveUpLabel;
    LinkLabel moveDownLabel;
    OpenFileDialog openFileDialog;
    TreeView treeView;
    LinkLabel renameLabel;
    LinkLabel deleteLabel;
    LinkLabel addAudioLabel;
    Button cancelButton;
    Button acceptButton;
    /// <summary>
    /// Removed tracks whose files are on disk; those files are deleted only on OK.
    /// </summary>
    readonly List<TrackNode> deletions = new List<TrackNode>();

    sealed class TrackListNode: TreeNode
    {
      public string Id { get; set; } 
    }

    /// <summary>
    /// AudioBytes is null for tracks loaded from settings and holds file contents for tracks added
    /// this session. Saving and deleting decide what to do from that.
    /// </summary>
    sealed class TrackNode : TreeNode
    {
      public string Extension { get; set; }
      public byte[] AudioBytes { get; set; }
      public string Id { get; set; }
    }
  }
}
