/*
 * Pairs a learned mapping profile with the field names learned and those still unresolved.
 */
using LANLARIO.Contracts;

namespace LANLARIO.Application;

public sealed record AutomaticLearningResult(
    LocalMappingProfile Profile,
    IReadOnlyList<string> LearnedFields,
    IReadOnlyList<string> UnresolvedFields);
