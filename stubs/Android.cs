// Stand-in for the Android host: what the app calls, acting as a device does and recording it.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Java.Util.Concurrent;

namespace Android.OS {
public enum BuildVersionCodes { O = 26, UpsideDownCake = 34 }
public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt = BuildVersionCodes.UpsideDownCake; } }
public interface IBinder { }
public class Bundle { }
}

namespace Android.Runtime { public class PreserveAttribute : Attribute { public bool AllMembers; } }

namespace Android.Content.PM {
public enum ForegroundService { None, TypeDataSync }
public class PackageInfo { public long LongVersionCode; }
public class PackageManager {
    public static Dictionary<string, long> Instalados = new();
    public class NameNotFoundException : Exception { }
    public PackageInfo GetPackageInfo(string nome, int flags) =>
        Instalados.TryGetValue(nome, out var v) ? new() { LongVersionCode = v } : throw new NameNotFoundException();
}
}

namespace Android.Content {
[Flags] public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }
public class Intent {
    public const string ActionView = "android.intent.action.VIEW";
    public System.Type? Component;
    public string? Data, Type;
    /// <summary>
    /// This stub drops the action, while Android's Intent keeps it.
    /// </summary>
    public Intent(string action) { }
    public Intent(Context ctx, System.Type tipo) => Component = tipo;
    public void SetDataAndType(string data, string tipo) { Data = data; Type = tipo; }
    public void AddFlags(ActivityFlags f) { }
}
public class Context {
    public const string NotificationService = "notification";
    public static Context App = new();
    public static List<Intent> Atividades = new();
    public static Dictionary<Type, Service> Servicos = new();
    public Context? ApplicationContext => App;
    public string? PackageName => "norvovik.setup";
    public PackageManager? PackageManager => new();
    public Java.IO.File? CacheDir => new(Directory.CreateDirectory(Path.GetTempPath() + PackageName).FullName);
    public object? GetSystemService(string nome) => nome == NotificationService ? NotificationManager.Instancia : null;
    public void StartActivity(Intent intent) { lock (Atividades) Atividades.Add(intent); }
    public void StartForegroundService(Intent intent) => StartService(intent);
    public void StartService(Intent intent) {
        var t = intent.Component!;
        if (!Servicos.TryGetValue(t, out var s)) { Servicos[t] = s = (Service)Activator.CreateInstance(t)!; s.OnCreate(); }
        // startId is always 1 here, whereas Android passes a new id on each start.
        s.OnStartCommand(intent, 0, 1);
    }
}
}

namespace Android.App {
public class ServiceAttribute : Attribute { public string? Name; public bool Enabled, Exported; public ForegroundService ForegroundServiceType; }
public class ActivityAttribute : Attribute { public bool MainLauncher; public string? Icon; }
public enum StartCommandResult { Sticky = 1 }
public enum StartCommandFlags { }
public enum NotificationImportance { Min }
public class Notification { public string? Title, Text; }
public class NotificationChannel(string id, string nome, NotificationImportance n) { public string Id = id; public string? Description; }
public class NotificationManager : Dictionary<string, NotificationChannel> {
    public static NotificationManager Instancia = new();
    public NotificationChannel? GetNotificationChannel(string id) => this.GetValueOrDefault(id);
    public void CreateNotificationChannel(NotificationChannel c) => this[c.Id] = c;
}
public class Activity : Context {
    public void Abrir() => OnCreate(null);
    protected virtual void OnCreate(Android.OS.Bundle? b) { }
    /// <summary>
    /// Finish does nothing in this stub, unlike Android, which closes the activity.
    /// </summary>
    public void Finish() { }
}
public abstract class Service : Context {
    public Notification? Notificacao;
    public ForegroundService TipoForeground;
    public abstract Android.OS.IBinder? OnBind(Intent? intent);
    public abstract StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId);
    public virtual void OnCreate() { }
    public virtual void OnDestroy() => Servicos.Remove(GetType());
    public void StartForeground(int id, Notification n, ForegroundService tipo = 0) { Notificacao = n; TipoForeground = tipo; }
}
}

namespace AndroidX.Core.App {
public static class NotificationCompat {
    public const int PriorityMin = -2;
    public class Builder(Context ctx, string canal) : Notification {
        public Builder SetContentTitle(string t) { Title = t; return this; }
        public Builder SetContentText(string t) { Text = t; return this; }
        /// <summary>
        /// These setters ignore their argument, unlike Android's builder, which stores it.
        /// </summary>
        public Builder SetSmallIcon(int i) => this; public Builder SetOngoing(bool b) => this;
        public Builder SetShowWhen(bool b) => this; public Builder SetPriority(int p) => this;
        /// <summary>
        /// Build returns the builder itself, while Android's builder returns a new Notification.
        /// </summary>
        public Notification Build() => this;
    }
}
}

namespace AndroidX.Core.Content {
public static class FileProvider {
    /// <summary>
    /// This stub maps any path, while Android's FileProvider throws for a file outside its
    /// configured roots.
    /// </summary>
    public static string GetUriForFile(Context ctx, string authority, Java.IO.File f) => $"content://{authority}{f.AbsolutePath}";
}
}

namespace Java.IO { public class File(string path) { public string AbsolutePath => path; } }

// Values are lengths in ms.
namespace Java.Util.Concurrent { public enum TimeUnit : long { Milliseconds = 1, Hours = 3_600_000 } }

namespace AndroidX.Work {
public enum NetworkType { Connected }
public enum BackoffPolicy { Exponential }
public enum ExistingPeriodicWorkPolicy { Keep }
public class WorkerParameters { }
public class Constraints {
    public NetworkType RequiredNetworkType;
    public class Builder : Constraints {
        public Builder SetRequiredNetworkType(NetworkType t) { RequiredNetworkType = t; return this; }
        public Constraints Build() => this;
    }
}
public class PeriodicWorkRequest {
    public Type WorkerClass = null!;
    public TimeSpan Interval, Backoff;
    public Constraints? Constraints;
    public ListenableWorker.Result Executar(Context ctx) => ((Worker)Activator.CreateInstance(WorkerClass, ctx, new WorkerParameters())!).DoWork();
    public class Builder : PeriodicWorkRequest {
        /// <summary>
        /// No lower bound is applied here, while WorkManager raises a period under 15 minutes to 15
        /// minutes.
        /// </summary>
        public Builder(Type worker, long intervalo, TimeUnit u) { WorkerClass = worker; Interval = TimeSpan.FromMilliseconds(intervalo * (long)u); }
        public Builder SetConstraints(Constraints c) { Constraints = c; return this; }
        public Builder SetBackoffCriteria(BackoffPolicy p, long atraso, TimeUnit u) { Backoff = TimeSpan.FromMilliseconds(atraso * (long)u); return this; }
        public PeriodicWorkRequest Build() => this;
    }
}
// Keep leaves an existing work.
public class WorkManager : Dictionary<string, PeriodicWorkRequest> {
    static WorkManager Instancia = new();
    public static WorkManager GetInstance(Context ctx) => Instancia;
    /// <summary>
    /// The policy is ignored, so an existing entry is always kept, even under policies for which
    /// WorkManager replaces it.
    /// </summary>
    public void EnqueueUniquePeriodicWork(string nome, ExistingPeriodicWorkPolicy p, PeriodicWorkRequest req) => TryAdd(nome, req);
}
public abstract class ListenableWorker(Context ctx) {
    public Context? ApplicationContext => ctx.ApplicationContext;
    public record Result(string Estado) { public static Result InvokeSuccess() => new("Success"); public static Result InvokeRetry() => new("Retry"); }
}
public abstract class Worker(Context ctx, WorkerParameters p) : ListenableWorker(ctx) { public abstract Result DoWork(); }
}

namespace norvovik.setup { public static class Resource { public static class Mipmap { public const int ic_launcher = 0x7f0d0000; } } }
