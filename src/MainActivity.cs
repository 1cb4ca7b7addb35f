/*
 * On launch, schedules the periodic update work, starts the foreground update service, then closes
 * at once without showing a screen.
 */
namespace norvovik.setup;

using Android.App;
using Android.OS;

[Activity(MainLauncher = true, Icon = "@mipmap/ic_launcher")]
public class MainActivity : Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        UpdateScheduler.Agendar(this);
        UpdateForegroundService.Iniciar(this);
        Finish();
    }
}
