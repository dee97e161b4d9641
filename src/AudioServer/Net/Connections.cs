/*
 * Owns a list of Connection objects. Add rejects null and duplicates, and lookups by string ID
 * search the list in order. ForEach turns any failure of the action into an AudioServerException.
 * Disposal shuts every connection down in three passes and then empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Com.VelneLia.AudioServer.Net
{
    internal sealed class Connections : Disposable, IEnumerable<Connection>
    {
        private readonly List<Connection> list = new List<Connection>();

        public void Add(Connection connection)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            // Duplicate detection goes through List.Contains, so it follows whatever equality
            // Connection defines.
            if (list.Contains(connection))
            {
                throw new AudioServerException("The specified connection is already in the collection.");
            }

            list.Add(connection);
        }

        public bool Contains(string connectionId)
        {
            return 0 <= FindIndex(connectionId);
        }

        public Connection Find(string connectionId)
        {
            int index = FindIndex(connectionId);

            return 0 <= index ? list[index] : null;
        }

        /// <summary>
        /// Null throws ArgumentNullException and an invalid ID throws AudioServerException. An ID
        /// not in the list gives -1, and a present one gives the index of its first match.
        /// </summary>
        public int FindIndex(string connectionId)
        {
            if (null == connectionId)
            {
                throw new ArgumentNullException("connectionId");
            }

            if (!Connection.IsValidId(connectionId))
            {
                throw new AudioServerException("The specified connection ID '" + connectionId + "' is invalid.");
            }

            for (int index = 0; index < list.Count; index++)
            {
                // String == compares ordinally and is case-sensitive.
                if (list[index].Id == connectionId)
                {
                    return index;
                }
            }

            return -1;
        }

        public void ForEach(Action<Connection> action)
        {
            if (null == action)
            {
                throw new ArgumentNullException("action");
            }

            try
            {
                // An exception from the action on one connection skips every connection after it.
                list.ForEach(action);
            }
            catch (AudioServerException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        public IEnumerator<Connection> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Remove(Connection connection)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            // List.Remove returns false when the connection is absent, and removes only the first
            // occurrence.
            if (!list.Remove(connection))
            {
                throw new AudioServerException("The specified connection is not in the collection.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != list)
            {
                // Close is called on every connection before any Join. No connection is waited on
                // before all of them have been closed, and all are joined before any is disposed.
                list.ForEach(
                    delegate(Connection connection) { connection.Close(); });
                list.ForEach(
                    delegate(Connection connection) { connection.Join(); });
                list.ForEach(
                    delegate(Connection connection) { connection.Dispose(); });
                list.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
