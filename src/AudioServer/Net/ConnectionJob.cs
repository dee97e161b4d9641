/*
 * Pairs a transaction with an optional callback that Notify calls with it. The job owns the
 * transaction and disposes it when the job is disposed. If construction fails, the half-built job
 * disposes itself before rethrowing.
 */
using System;
using Com.VelneLia.AudioServer.IO;

namespace Com.VelneLia.AudioServer.Net
{
	//---------------------------------------------------------------------
	//	class ConnectionJob
	//---------------------------------------------------------------------

	internal sealed class ConnectionJob : Disposable
	{
		private Transaction transaction;

		public ConnectionJob( Transaction transaction, Action<Transaction> action )
		{
			try
			{
				if ( transaction == null ) throw new ArgumentNullException( "transaction" );

				this.Action = action;
				this.transaction = transaction;
			}
			catch
			{
				// The transaction field is still unset when the null check throws, so this cleanup
				// leaves the caller's transaction alone.
				Dispose();
				throw;
			}
		}

		// Properties

		public Action<Transaction> Action { get; private set; }

		public Transaction Transaction { get { return this.transaction; } }

		// Methods

		public void Notify()
		{
			// With no callback, Notify does nothing.
			if ( Action != null ) Action( transaction );
		}

		//----- Protected methods --------------------------------------

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				SafeDispose( ref this.transaction );
			}
			base.Dispose( disposing );
		}
	}
}
