/*
 * Runs a foreground service whose background loop checks for a Setup update and then a player
 * update every Intervalo. OnCreate registers the notification channel. Each OnStartCommand puts
 * the service in the foreground before starting the loop. A static flag keeps a single loop across
 * repeated start commands, and OnDestroy cancels the loop's token and clears that flag.
 */
namespace norvovik.setup;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using Sentry;

[Service(Name = "norvovik.setup.UpdateForegroundService",
         Enabled = true, Exported = false,
         ForegroundServiceType = ForegroundService.TypeDataSync)]
public class UpdateForegroundService : Service
{
    private const string ChannelId      = "norvovik.setup.updates";
    private const int    NotificationId = 4711;
    private static readonly TimeSpan Intervalo = TimeSpan.FromHours(6);

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Static, so it spans service instances. It stops a second loop from starting while one runs,
    /// and only OnDestroy clears it.
    /// </summary>
    private static bool _lacoAtivo;

    public override IBinder? OnBind(Intent? intent) => null;

    public override void OnCreate()
    {
        base.OnCreate();
        CriarCanal();
    }

    /// <summary>
    /// StartForeground comes first because a service launched with StartForegroundService must
    /// enter the foreground promptly or the system stops the app. Sticky asks the system to
    /// recreate the service after it is killed, even when startup threw.
    /// </summary>
    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {
        try
        {
            IniciarForeground();
            IniciarLaco();
        }
        catch (Exception ex) { try { SentrySdk.CaptureException(ex); } catch { } }
        return StartCommandResult.Sticky;
    }

    public override void OnDestroy()
    {
        try { _cts?.Cancel(); } catch { }
        _lacoAtivo = false;
        base.OnDestroy();
    }

    private void IniciarForeground()
    {
        var notification = new NotificationCompat.Builder(this, ChannelId)
            .SetContentTitle("NorvoVik")
            .SetContentText("Mantendo o player atualizado")
            .SetSmallIcon(Resource.Mipmap.ic_launcher)
            .SetOngoing(true)
            .SetShowWhen(false)
            .SetPriority(NotificationCompat.PriorityMin)
            .Build();

        // API 34 and later take the service type explicitly, matching the dataSync type declared
        // on the class.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.UpsideDownCake)
            StartForeground(NotificationId, notification, ForegroundService.TypeDataSync);
        else
            StartForeground(NotificationId, notification);
    }

    private void IniciarLaco()
    {
        if (_lacoAtivo) return;
        _lacoAtivo = true;

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        var ctx = ApplicationContext!;

        // The loop holds the application context, which outlives this service. The first pass runs
        // at once and the next ones follow every Intervalo. Each check has its own catch, so a
        // failing Setup check still lets the player check run.
        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                // NorvoVik.Setup: verifica + instala o Setup
                try { await UpdateChecker.VerificarEInstalarSetupAsync(ctx, null).ConfigureAwait(false); }
                catch (Exception ex) { try { SentrySdk.CaptureException(ex); } catch { } }
                // Player norvovik.app: atualiza se houver versao nova
                try { await UpdateChecker.VerificarEInstalarAsync(ctx, null).ConfigureAwait(false); }
                catch (Exception ex) { try { SentrySdk.CaptureException(ex); } catch { } }

                // Cancelling _cts in OnDestroy wakes this wait and breaks the loop.
                try { await Task.Delay(Intervalo, token).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }, token);
    }

    private void CriarCanal()
    {
        // Channels exist only from API 26. An existing channel is left unchanged.
        if (Build.VERSION.SdkInt < BuildVersionCodes.O) return;
        var mgr = (NotificationManager?)GetSystemService(NotificationService);
        if (mgr is null || mgr.GetNotificationChannel(ChannelId) is not null) return;
        var channel = new NotificationChannel(ChannelId, "NorvoVik Setup",
            NotificationImportance.Min)
        {
            Description = "Mantém o player norvovik.app atualizado",
        };
        mgr.CreateNotificationChannel(channel);
    }

    public static void Iniciar(Context ctx)
    {
        try
        {
            var intent = new Intent(ctx, typeof(UpdateForegroundService));
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) ctx.StartForegroundService(intent);
            else ctx.StartService(intent);
        }
        catch (Exception ex) { try { SentrySdk.CaptureException(ex); } catch { } }
    }
}
