/*
 * Registers a unique periodic WorkManager job and defines the worker it runs. The worker reports
 * success or retry to WorkManager based only on the player check.
 */
namespace norvovik.setup;

using Android.Content;
using AndroidX.Work;
using Java.Util.Concurrent;
using Sentry;

/// <summary>
/// Agenda o verificador de atualização (WorkManager: 24h, com rede conectada,
/// trabalho único mantido se já agendado). O UpdateWorker faz 2 checks por execução:
///   1) NorvoVik.Setup (o próprio Setup)
///   2) norvovik.app    (o player)
/// </summary>
public static class UpdateScheduler
{
    public const string WorkName = "norvovik-setup-daily-update";

    public static void Agendar(Context ctx)
    {
        try
        {
            var constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected)
                .Build();

            // With exponential backoff, a retrying run waits about 10 s, then 20 s, then 40 s,
            // doubling each time.
            var req = new PeriodicWorkRequest.Builder(
                    typeof(UpdateWorker), 24, TimeUnit.Hours)
                .SetConstraints(constraints)
                .SetBackoffCriteria(BackoffPolicy.Exponential, 10000, TimeUnit.Milliseconds)
                .Build();

            // Keep leaves an already enqueued job and its timing untouched, so repeated Agendar
            // calls do not restart the 24-hour period.
            WorkManager.GetInstance(ctx)
                .EnqueueUniquePeriodicWork(WorkName,
                    ExistingPeriodicWorkPolicy.Keep, req);
        }
        catch (Exception ex)
        {
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }
}

[Android.Runtime.Preserve(AllMembers = true)]   // não pode ser podada pelo trimmer
public class UpdateWorker : Worker
{
    public UpdateWorker(Context context, WorkerParameters workerParams)
        : base(context, workerParams)
    {
    }

    public override ListenableWorker.Result DoWork()
    {
        try
        {
            // A Setup check failure is only reported here and never turns the run into a retry.
            try { UpdateChecker.VerificarEInstalarSetupAsync(ApplicationContext!, null).GetAwaiter().GetResult(); }
            catch (Exception ex) { try { SentrySdk.CaptureException(ex); } catch { } }

            var r = UpdateChecker.VerificarEInstalarAsync(ApplicationContext!, null).GetAwaiter().GetResult();
            // SemRede and Falha trigger a retry with backoff. JaAtualizado and InstalacaoIniciada
            // end the run as success.
            return r switch
            {
                UpdateResultado.SemRede => ListenableWorker.Result.InvokeRetry(),
                UpdateResultado.Falha => ListenableWorker.Result.InvokeRetry(),
                _ => ListenableWorker.Result.InvokeSuccess(),
            };
        }
        catch (Exception ex)
        {
            try { SentrySdk.CaptureException(ex); } catch { }
            // This catch covers exceptions from the player check, which are retried like Falha.
            return ListenableWorker.Result.InvokeRetry();
        }
    }
}
