/*
 * Holds a named, ordered list of track IDs read from an XML element's Id and Name attributes and
 * its Track children. The constructor fills the list and then validates it, so an instance that
 * exists has a non-empty Id, a non-null Name and track IDs that pass Track.IsValidId. The data can
 * be written back as XML attributes and Track elements, or as a sequence of values to a stream.
 * ForEach turns any other exception raised by its callback into an AudioServerException.
 */
namespace Com.VelneLia.AudioServer.Data
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Xml;

  #endregion

  internal sealed class TrackList : IEnumerable<string>
  {
    #region Fields

    /// <summary>
    /// Track IDs in the order Xml.Find returns the Track nodes; duplicates are not removed.
    /// </summary>
    private readonly List<string> list = new List<string>();

    #endregion

    #region Constructors

    public TrackList(XmlNode node)
    {
      if (null == node)
      {
        throw new ArgumentNullException("node");
      }

      Id = Xml.GetAttributeValue(node, "Id");
      Name = Xml.GetAttributeValue(node, "Name");

      foreach (XmlNode trackNode in Xml.Find(node, "Track"))
      {
        list.Add(Xml.GetAttributeValue(trackNode, "Id"));
      }

      // Runs only after Id, Name and every track ID are assigned, since each check reads them.
      Verify();
    }

    #endregion

    #region Properties

    public int Count
    {
      get
      {
        return list.Count;
      }
    }

    public string Id
    {
      get;
      private set;
    }

    public string Name
    {
      get;
      private set;
    }

    public string this[int index]
    {
      get
      {
        return list[index];
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Only a null or empty ID is rejected; any other string, including whitespace, passes.
    /// </summary>
    public static bool IsValidId(string trackListId)
    {
      return !string.IsNullOrEmpty(trackListId);
    }

    public static bool IsValidName(string name)
    {
      return null != name;
    }

    public void ForEach(Action<string> action)
    {
      if (null == action)
      {
        throw new ArgumentNullException("action");
      }

      try
      {
        list.ForEach(action);
      }
      catch (AudioServerException)
      {
        // AudioServerException passes through unchanged, so the messages Verify raises are not
        // wrapped a second time.
        throw;
      }
      catch (Exception exception)
      {
        throw new AudioServerException(exception.Message, exception);
      }
    }

    public IEnumerator<string> GetEnumerator()
    {
      return list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void WriteTo(Stream stream)
    {
      if (null == stream)
      {
        throw new ArgumentNullException("stream");
      }

      using (var writer = new IO.StreamWriter(stream))
      {
        writer.Write(Id);
        writer.Write(Name);
        // The count is written before the IDs so a reader knows how many values follow.
        writer.Write(list.Count);
        ForEach(writer.Write);
      }
    }

    public void WriteTo(XmlNode node)
    {
      if (null == node)
      {
        throw new ArgumentNullException("node");
      }

      Xml.AppendAttribute(node, "Id", Id);
      Xml.AppendAttribute(node, "Name", Name);

      foreach (string id in this)
      {
        var trackNode = Xml.AppendElement(node, "Track");
        Xml.AppendAttribute(trackNode, "Id", id);
      }
    }

    private void Verify()
    {
      if (!IsValidId(Id))
      {
        throw new AudioServerException(string.Empty +
          "The track list ID '" + Id + "' is invalid.");
      }

      if (!IsValidName(Name))
      {
        throw new AudioServerException(string.Empty +
          "The track list name '" + Name + "' is invalid for the track list with ID '" +
          Id + "'.");
      }

      ForEach(id =>
      {
        if (!Track.IsValidId(id))
        {
          throw new AudioServerException(string.Empty +
            "The track ID '" + id + "' is invalid for the track list with ID '" +
            Id + "'.");
        }
      });
    }

    #endregion
  }
}
