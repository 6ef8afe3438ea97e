/*
 * Describes a generated e-invoice, either as in-memory bytes or as the path of a file on disk.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed record GeneratedEInvoice(EInvoiceProfile Profile, string FileName, ReadOnlyMemory<byte> Content);

public sealed record GeneratedEInvoiceFile(EInvoiceProfile Profile, string FileName, string FullPath);
