/*
 * Lets callers await disposal of ADO.NET commands, readers, connections and transactions, using
 * the object's asynchronous disposal when it has one and plain Dispose otherwise.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;

// Ado.Net have special support for asynchronous dispose for some specific types
internal static class AdoAsyncDispose
{
	public static ValueTask DisposeAsync(this DbCommand command)
	{
		return TryDisposeAsync(command);
	}

	public static ValueTask DisposeAsync(this DbDataReader dataReader)
	{
		return TryDisposeAsync(dataReader);
	}

	public static ValueTask DisposeAsync(this DbConnection connection)
	{
		return TryDisposeAsync(connection);
	}

	public static ValueTask DisposeAsync(this DbTransaction transaction)
	{
		return TryDisposeAsync(transaction);
	}

	static ValueTask TryDisposeAsync(IDisposable disposable)
	{
		if (disposable is IAsyncDisposable asyncDisposable)
		{
			return asyncDisposable.DisposeAsync();
		}

		disposable.Dispose();
		// A default ValueTask is already completed, so awaiting it resumes at once.
		return default;
	}
}
