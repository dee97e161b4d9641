using System;
using System.Collections.Generic;

namespace Com.VelneLia.AudioServer
{
    /// <summary>
    /// Defines a value that raises <see cref="ValueChanged"/> when a new value
    /// replaces it.
    /// </summary>
    /// 
    internal sealed class Subject<T>
    {
        #region Fields

        /// <summary>
        /// Defines the current value.
        /// </summary>
        /// 
        private T value;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a subject holding the specified value.
        /// </summary>
        /// 
        /// <param name="value">
        /// The initial value.
        /// </param>
        /// 
        public Subject(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// Constructs a subject holding the specified value and calling the
        /// specified handler when it changes.
        /// </summary>
        /// 
        /// <param name="value">
        /// The initial value.
        /// </param>
        /// 
        /// <param name="handler">
        /// The handler for <see cref="ValueChanged"/>.
        /// </param>
        /// 
        public Subject(T value, EventHandler handler)
            : this(value)
        {
            this.ValueChanged += handler;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the value changes.
        /// </summary>
        /// 
        public event EventHandler ValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value; setting a different value raises <see
        /// cref="ValueChanged"/>.
        /// </summary>
        /// 
        /// <value>
        /// The current value.
        /// </value>
        /// 
        public T Value
        {
            get
            {
                return this.value;
            }

            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                Program.Dispatch(this.ValueChanged, this);
            }
        }

        #endregion
    }
}
