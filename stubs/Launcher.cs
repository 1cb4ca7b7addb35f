// Stand-in for the device's launcher and WorkManager; its arguments are in the README.
using Android.Content;
using AndroidX.Work;
using norvovik.setup;

UpdateChecker.Servidor = args[0];
foreach (var p in args.Skip(1).Select(a => a.Split('=')))
    Android.Content.PM.PackageManager.Instalados[p[0]] = long.Parse(p[1]);

// A tap on the icon; the service's first pass then runs.
new MainActivity().Abrir();
Thread.Sleep(2000);

foreach (var s in Context.Servicos.Values)
    Console.WriteLine($"Notification ({s.TipoForeground}): {s.Notificacao?.Title} - {s.Notificacao?.Text}");
foreach (var (nome, r) in WorkManager.GetInstance(Context.App))
    Console.WriteLine($"Work {nome}: every {r.Interval.TotalHours} h, DoWork -> {r.Executar(Context.App).Estado}");
Console.WriteLine($"Player check: {UpdateChecker.VerificarEInstalarAsync(Context.App, null).Result}");
foreach (var i in Context.Atividades) Console.WriteLine($"Installer: {i.Data} ({i.Type})");
