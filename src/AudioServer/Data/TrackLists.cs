/*
 * Holds the track lists read from a settings XML node in document order, and the constructor
 * rejects duplicate IDs. Lookups go through FindIndexOf, which checks the ID's form before a
 * linear scan; Find and Contains build on it. ForEach and both WriteTo overloads visit the lists
 * in order. They rethrow AudioServerException unchanged and wrap any other failure in an
 * AudioServerException with the same message, so callers see only that one type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
  sealed class TrackLists: IEnumerable<TrackList>
  {
    public TrackLists(XmlNode node)
    {
      if (null == node)
        throw new ArgumentNullException("node");
      // Each TrackList child becomes an entry in the order found. Verify runs only after all are
      // loaded, so a duplicate anywhere in the node fails the whole constructor.
      foreach(XmlNode trackListNode in Xml.Find(node, "TrackList"))
        list.Add(new TrackList(trackListNode));
      Verify();
    }

    public bool Contains(string trackListId)
    {
      // FindIndexOf throws on a null or malformed ID, so this returns false only for a well-formed
      // ID that is absent, not for bad input.
      return null != Find(trackListId);
    }

    public IEnumerator<TrackList> GetEnumerator()
    {
      return list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public TrackList Find(string trackListId)
    {
      int index = FindIndexOf(trackListId);
      return -1 == index ? null : list[index];
    }

    public int FindIndexOf(string trackListId)
    {
      if (null == trackListId)
        throw new ArgumentNullException("trackListId");
      if(!TrackList.IsValidId(trackListId))
        throw new AudioServerException(string.Empty + "The specified track list ID '" + trackListId + "' is invalid.");
      for (int index = 0; index < list.Count; index++)
      {
        // IDs are matched by exact, case-sensitive string equality; the first match wins, although
        // Verify ensures there is at most one.
        if (list[index].Id == trackListId)
          return index;
      }
      return -1;
    }

    public void ForEach(Action<TrackList> action)
    {
      if (null == action)
        throw new ArgumentNullException("action");
      try
      {
        list.ForEach(action);
      }
      catch(AudioServerException)
      {
        throw;
      }
      catch(Exception exception)
      {
        throw new AudioServerException(exception.Message, exception);
      }
    }

    public void WriteTo(Stream stream)
    {
      if (null == stream)
        throw new ArgumentNullException("stream");
      try
      {
        using(IO.StreamWriter writer = new IO.StreamWriter(stream))
        {
          writer.Write(list.Count);
        }
        list.ForEach(delegate(TrackList trackList)
        {
          trackList.WriteTo(stream);
        });
      }
      catch(AudioServerException)
      {
        throw;
      }
      catch(Exception exception)
      {
        throw new AudioServerException(exception.Message, exception);
      }
    }

    public void WriteTo(XmlNode node)
    {
      if (null == node)
        throw new ArgumentNullException("node");
      try
      {
        list.ForEach(delegate(TrackList trackList)
        {
          // Each list is written into its own new TrackList child element appended under the given
          // node, keeping the list order.
          trackList.WriteTo(Xml.AppendElement(node, "TrackList"));
        });
      }
      catch (AudioServerException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw new AudioServerException(exception.Message, exception);
      }
    }

    /// <summary>
    /// Compares every pair once; with three lists it checks (0,1), (0,2) and (1,2), and throws on
    /// the first repeated ID.
    /// </summary>
    void Verify()
    {
      for (int outerIndex = 0; outerIndex < list.Count - 1; outerIndex++)
      {
        for(int innerIndex = outerIndex + 1; innerIndex < list.Count; innerIndex++)
        {
          if(list[outerIndex].Id == list[innerIndex].Id)
            throw new AudioServerException(string.Empty + "Two track lists have the same id '"  + list[outerIndex].Id + "'.");
        }
      }
    }

    readonly List<TrackList> list = new List<TrackList>();
  }
}
