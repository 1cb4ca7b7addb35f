/*
 * Outcomes of an update check, mapped by UpdateWorker to retry or success.
 */
namespace norvovik.setup;

public enum UpdateResultado
{
    SemRede            = 0,
    JaAtualizado       = 1,
    InstalacaoIniciada = 2,
    Falha              = 3,
}
