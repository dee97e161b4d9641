using System;
using System.Collections.Generic;

namespace Com.VelneLia.AudioServer
{
    /// <summary>
    /// Defines the base class of the objects that own resources: the objects
    /// handed to <see cref="Manage{T}"/> are disposed with their owner.
    /// </summary>
    /// 
    internal abstract class Disposable : IDisposable
    {
        #region Fields

        /// <summary>
        /// Defines the resources disposed with this object, in the order they
        /// were handed over.
        /// </summary>
        /// 
        private readonly List<IDisposable> managed = new List<IDisposable>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the object has been disposed.
        /// </summary>
        /// 
        /// <value>
        /// <see langword="true"/> once the object has been disposed.
        /// </value>
        /// 
        public bool IsDisposed
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes the specified object, if it isn't <see langword="null"/>,
        /// and sets the reference to <see langword="null"/>.
        /// </summary>
        /// 
        /// <param name="item">
        /// The reference to the object being disposed.
        /// </param>
        /// 
        public static void SafeDispose<T>(ref T item) where T : class, IDisposable
        {
            if (item != null)
            {
                item.Dispose();
                item = null;
            }
        }

        /// <summary>
        /// Releases the resources used by the object. A second call does
        /// nothing.
        /// </summary>
        /// 
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Verifies that the object has not been disposed.
        /// </summary>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the object has been disposed.
        /// </exception>
        /// 
        public void VerifyNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new AudioServerException(string.Empty +
                    "The " + this.GetType().Name + " has been disposed.");
            }
        }

        /// <summary>
        /// Releases the resources used by the object, the managed ones last
        /// handed over first.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <see langword="true"/> if managed resources should be disposed;
        /// otherwise, <see langword="false"/>.
        /// </param>
        /// 
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                for (int index = this.managed.Count - 1; index >= 0; index--)
                {
                    this.managed[index].Dispose();
                }

                this.managed.Clear();
            }

            this.IsDisposed = true;
        }

        /// <summary>
        /// Hands over the specified resource, which is disposed with this
        /// object.
        /// </summary>
        /// 
        /// <param name="item">
        /// The resource to dispose with this object.
        /// </param>
        /// 
        /// <returns>
        /// The specified resource.
        /// </returns>
        /// 
        protected T Manage<T>(T item) where T : IDisposable
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.managed.Add(item);
            return item;
        }

        #endregion
    }
}
