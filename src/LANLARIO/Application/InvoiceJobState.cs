/*
 * States an invoice job can pass through, from Created to the end states Completed, Failed or
 * Cancelled.
 */
namespace LANLARIO.Application;

public enum InvoiceJobState
{
    Created,
    Importing,
    AnalyzingPdf,
    RunningOcr,
    Extracting,
    ValidatingExtraction,
    AwaitingReview,
    ReadyForGeneration,
    Generating,
    ValidatingOutput,
    Completed,
    Failed,
    Cancelled
}
