/*
 * Pairs a source name with a delegate that opens its stream asynchronously only when invoked.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace App.Updates;

internal sealed record StreamSource(string SourceName, Func<Task<Stream>> OpenStream)
{
    public string GetSourceName() => SourceName;
    public Func<Task<Stream>> GetOpenStream() => OpenStream;
}
