/*
 * Lazily streams rows from a SQL Server Compact connection as typed objects, one row per MoveNext,
 * through state-machine classes that are each both the sequence and its own enumerator.
 * GetEnumerator returns the same object when it is still unenumerated (state -2) on the thread
 * that created it, and otherwise returns a fresh instance in state 0; either way it copies
 * CallerToken into the private cancelToken. The first MoveNext acquires three nested resources in
 * order: a disposable from CommandFactory.Create, a connection from the reader, and a row
 * enumerator from a query. The negative states record which of these are held, so that Dispose, an
 * exception or the end of the rows releases them in reverse order; state 1 means a row has just
 * been yielded with all three still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using System.Data.SqlServerCe;
using Oblatix.CyveTor.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		internal sealed partial class SourceTagInstanceEnumerator : IEnumerable<SourceTagSourceInstanceDocument>, IEnumerable, IEnumerator<SourceTagSourceInstanceDocument>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Returns the value stored by the last successful MoveNext, or null if no row has been
			/// yielded yet.
			/// </summary>
			SourceTagSourceInstanceDocument IEnumerator<SourceTagSourceInstanceDocument>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			/// <summary>
			/// The sequence is single-pass. To read it again, call GetEnumerator, which returns a
			/// new instance once this one has left state -2.
			/// </summary>
			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<SourceTagSourceInstanceDocument> IEnumerable<SourceTagSourceInstanceDocument>.GetEnumerator()
			{
				SourceTagInstanceEnumerator result;
				// For example, the first foreach on the creating thread reuses this object. A
				// second foreach, or one started from another thread, gets its own instance, so
				// two enumerations never share a connection.
				if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					result = this;
				}
				else
				{
					result = new SourceTagInstanceEnumerator(0);
					result.Owner = Owner;
				}
				// Each enumerator keeps its own copy of the token, which MoveNext uses when it
				// opens the connection and checks for cancellation.
				result.cancelToken = CallerToken;
				return result;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SourceTagSourceInstanceDocument>)this).GetEnumerator();
			}

			/// <summary>
			/// Each release helper lowers the state to the scope outside its resource before
			/// freeing it. After all three have run the state is -1, so a repeated Dispose returns
			/// at once and frees nothing twice.
			/// </summary>
			private void ReleaseDisposable()
			{
				state = -1;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			private void ReleaseConnection()
			{
				state = -3;
				if (connection != null)
				{
					connection.Dispose();
				}
			}

			private void ReleaseRowReader()
			{
				state = -4;
				if (rowReader != null)
				{
					rowReader.Dispose();
				}
			}
		}

		internal sealed class SourceTagInstanceCacheEnumerator : IEnumerable<SourceTagSourceInstanceCacheDocument>, IEnumerable, IEnumerator<SourceTagSourceInstanceCacheDocument>, IDisposable, IEnumerator
		{
			/// <summary>
			/// -2 means not yet enumerated, 0 means ready to start, -1 means finished or failed,
			/// -3/-4/-5 mean one, two or three resources are held, and 1 means suspended after a
			/// row.
			/// </summary>
			private int state;

			private SourceTagSourceInstanceCacheDocument current;

			/// <summary>
			/// Records the creating thread for the reuse check in GetEnumerator.
			/// </summary>
			private int threadId;

			/// <summary>
			/// Supplies connections and must be set before the first MoveNext.
			/// </summary>
			public SourceDatabaseReader
				Reader;

			private CancellationToken
				cancelToken;

			public CancellationToken
				CallerToken;

			private IDisposable
				disposable;

			private SqlCeConnection
				connection;

			private IEnumerator<object[]>
				rowReader;

			[DebuggerHidden]
			public SourceTagInstanceCacheEnumerator(int initialState)
			{
				state = initialState;
				threadId = Environment.CurrentManagedThreadId;
			}

			/// <summary>
			/// Worked cases: state 1 or -5 releases the row reader, the connection and the
			/// disposable. State -4 returns early, but the enclosing finally blocks still release
			/// the connection and then the disposable. State -3 releases only the disposable.
			/// States -2, -1 and 0 release nothing.
			/// </summary>
			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				int currentState = state;
				if ((currentState < -5 || currentState > -3) && currentState != 1)
				{
					return;
				}
				try
				{
					if ((currentState < -5 || currentState > -4) && currentState != 1)
					{
						return;
					}
					try
					{
						if (currentState != -5 && currentState != 1)
						{
							return;
						}
						try
						{
						}
						finally
						{
							ReleaseRowReader();
						}
					}
					finally
					{
						ReleaseConnection();
					}
				}
				finally
				{
					ReleaseDisposable();
				}
			}

			bool IEnumerator.MoveNext()
			{
				// Any exception lets Dispose unwind whatever the current state says is held, and
				// then the original exception is rethrown.
				try
				{
					switch (state)
					{
					case 0:
						// The state is -1 while the disposable is created, so a throw from Create
						// leaves nothing for Dispose to release.
						state = -1;
						disposable = CommandFactory.Create(StringTable.das(2712), null);
						// From here on, a failure to open the connection releases only the
						// disposable.
						state = -3;
						connection = Reader.OpenConnection(cancelToken);
						state = -4;
						// Cancellation is checked once, after the connection opens and before the
						// query runs. Rows read later are not checked in this method.
						cancelToken.ThrowIfCancellationRequested();
						string sql = StringTable.das(2867);
						rowReader = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
						// All three resources are now held. Any throw while reading rows releases
						// all of them.
						state = -5;
						break;
					// Resuming after a yielded row moves back to -5 before the next row is read.
					case 1:
						state = -5;
						break;
					// Any other state, such as -1 after the end or after a failure, simply reports
					// no more rows.
					default:
						return false;
					}
					if (rowReader.MoveNext())
					{
						object[] row = rowReader.Current;
						// Column 0 is converted and deserialized as JSON with the shared settings.
						// Column 1 is then applied to the resulting document.
						SourceTagSourceInstanceCacheDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(ExceptionDescriber.dkb(row[0]), JsonSettingsProvider.GetSettings());
						SelfReferenceHolder053.gzo(document, Holder512.gpo(row[1]));
						current = document;
						state = 1;
						return true;
					}
					// At the end of the rows the resources are freed in reverse order and their
					// fields cleared. The state ends at -1, so any further MoveNext returns false.
					ReleaseRowReader();
					rowReader = null;
					ReleaseConnection();
					connection = null;
					ReleaseDisposable();
					disposable = null;
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			SourceTagSourceInstanceCacheDocument IEnumerator<SourceTagSourceInstanceCacheDocument>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<SourceTagSourceInstanceCacheDocument> IEnumerable<SourceTagSourceInstanceCacheDocument>.GetEnumerator()
			{
				SourceTagInstanceCacheEnumerator result;
				if (state == -2 && threadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					result = this;
				}
				else
				{
					result = new SourceTagInstanceCacheEnumerator(0);
					result.Reader = Reader;
				}
				result.cancelToken = CallerToken;
				return result;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SourceTagSourceInstanceCacheDocument>)this).GetEnumerator();
			}

			private void ReleaseDisposable()
			{
				state = -1;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			private void ReleaseConnection()
			{
				state = -3;
				if (connection != null)
				{
					connection.Dispose();
				}
			}

			private void ReleaseRowReader()
			{
				state = -4;
				if (rowReader != null)
				{
					rowReader.Dispose();
				}
			}
		}

		/// <summary>
		/// Runs the same state machine as the cache enumerator, but with its own query and a
		/// column-by-column mapping into SourceServer.
		/// </summary>
		internal sealed class ServerIterator : IEnumerable<SourceServer>, IEnumerable, IEnumerator<SourceServer>, IDisposable, IEnumerator
		{
			private int state;

			private SourceServer current;

			private int threadId;

			public SourceDatabaseReader
				Reader;

			private CancellationToken
				cancelToken;

			public CancellationToken
				CallerToken;

			private IDisposable
				disposable;

			private SqlCeConnection
				connection;

			private IEnumerator<object[]>
				rowReader;

			[DebuggerHidden]
			public ServerIterator(int initialState)
			{
				state = initialState;
				threadId = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				int currentState = state;
				if ((currentState < -5 || currentState > -3) && currentState != 1)
				{
					return;
				}
				try
				{
					if ((currentState < -5 || currentState > -4) && currentState != 1)
					{
						return;
					}
					try
					{
						if (currentState != -5 && currentState != 1)
						{
							return;
						}
						try
						{
						}
						finally
						{
							ReleaseRowReader();
						}
					}
					finally
					{
						ReleaseConnection();
					}
				}
				finally
				{
					ReleaseDisposable();
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (state)
					{
					case 0:
						state = -1;
						// As above, the state steps through -1, -3, -4 and -5 as each resource is
						// acquired, so a failure releases only what has already been acquired.
						disposable = CommandFactory.Create(StringTable.das(2582), null);
						state = -3;
						connection = Reader.OpenConnection(cancelToken);
						state = -4;
						cancelToken.ThrowIfCancellationRequested();
						string sql = StringTable.das(2742);
						rowReader = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
						state = -5;
						break;
					case 1:
						state = -5;
						break;
					default:
						return false;
					}
					if (rowReader.MoveNext())
					{
						object[] row = rowReader.Current;
						// Columns 0 to 3 are read by position. The remaining two column indices
						// come from ResourceTables.GetInt.
						SourceServer server = SelfReferenceHolder059.haa();
						SelfReferenceHolder060.hac(server, Holder512.gpo(row[0]));
						// Passing a null format provider makes Convert.ToString use the current
						// culture.
						SelfReferenceHolder061.hae(server, Convert.ToString(row[1], null));
						SelfReferenceHolder062.hag(server, Convert.ToString(row[2], null));
						SelfReferenceHolder063.hai(server, Convert.ToString(row[3], null));
						SelfReferenceHolder064.hak(server, Holder544.gsa(row[ResourceTables.GetInt(15)]));
						// The converted value is cast to ApproveServerTagsType without any range
						// check, so an unknown number passes through as an unnamed enum value.
						SelfReferenceHolder065.ham(server, (ApproveServerTagsType)Holder512.gpo(row[ResourceTables.GetInt(14)]));
						current = server;
						state = 1;
						return true;
					}
					ReleaseRowReader();
					rowReader = null;
					ReleaseConnection();
					connection = null;
					ReleaseDisposable();
					disposable = null;
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			SourceServer IEnumerator<SourceServer>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			/// <summary>
			/// Single-pass, as in the other enumerators.
			/// </summary>
			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<SourceServer> IEnumerable<SourceServer>.GetEnumerator()
			{
				ServerIterator result;
				// Reuse happens only on the first GetEnumerator call from the creating thread. Any
				// other call gets a new ServerIterator sharing the same Reader.
				if (state == -2 && threadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					result = this;
				}
				else
				{
					result = new ServerIterator(0);
					result.Reader = Reader;
				}
				result.cancelToken = CallerToken;
				return result;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SourceServer>)this).GetEnumerator();
			}

			private void ReleaseDisposable()
			{
				state = -1;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			private void ReleaseConnection()
			{
				state = -3;
				if (connection != null)
				{
					connection.Dispose();
				}
			}

			private void ReleaseRowReader()
			{
				state = -4;
				if (rowReader != null)
				{
					rowReader.Dispose();
				}
			}
		}

		internal sealed partial class SourceServerDocumentEnumerator : IEnumerable<SourceServerDocument>, IEnumerable, IEnumerator<SourceServerDocument>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Has the same field layout as the other enumerators. Here the command field holds the
			/// first acquired resource.
			/// </summary>
			private int state;

			private SourceServerDocument current;

			private int threadId;

			public SourceDatabaseReader
				Reader;

			private CancellationToken
				cancelToken;

			public CancellationToken
				CallerToken;

			private IDisposable
				command;

			private SqlCeConnection
				connection;

			private IEnumerator<object[]>
				rowReader;

			/// <summary>
			/// The initial state decides whether this object can be handed out by GetEnumerator
			/// (-2) or is already an enumerator ready to start (0).
			/// </summary>
			[DebuggerHidden]
			public SourceServerDocumentEnumerator(int initialState)
			{
				state = initialState;
				threadId = Environment.CurrentManagedThreadId;
			}
		}

	}
}
