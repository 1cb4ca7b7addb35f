/*
 * Runs the update flow against a local HttpListener that serves files from a dictionary by path
 * and answers 404 for anything else. The constructor clears installed packages, takes a free
 * loopback port by binding a TcpListener to port 0 and releasing it, and points
 * UpdateChecker.Servidor there. One test walks the app check through Falha, InstalacaoIniciada,
 * JaAtualizado and SemRede, and the other opens MainActivity and checks the scheduled work, the
 * foreground service and the worker's results.
 */
namespace norvovik.setup.Tests;

using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Work;
using Xunit;

// One class, as the tests share the stand-in's statics.
public class UpdateTests : IDisposable
{
    readonly Dictionary<string, byte[]> _arquivos = new() { ["/p.apk"] = [1, 2, 3] };
    readonly HttpListener _http = new();

    public UpdateTests()
    {
        PackageManager.Instalados.Clear();
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        _http.Prefixes.Add(UpdateChecker.Servidor = $"http://127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}/");
        l.Stop();
        _http.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var c = await _http.GetContextAsync();
                if (_arquivos.TryGetValue(c.Request.Url.AbsolutePath, out var b)) c.Response.OutputStream.Write(b);
                else c.Response.StatusCode = 404;
                c.Response.Close();
            }
        });
    }

    public void Dispose() => _http.Close();

    /// <summary>
    /// Both packages get version 5 pointing at the same p.apk, so installed 4 updates and installed
    /// 5 does not.
    /// </summary>
    void Publicar(string pacote) => _arquivos[$"/{pacote}.json"] = """{"versionCode": 5, "url": "p.apk"}"""u8.ToArray();

    Task<UpdateResultado> Player() => UpdateChecker.VerificarEInstalarAsync(Context.App, null);

    [Fact]
    public async Task PlayerDaCadaResultado()
    {
        // Nothing is published yet, so the JSON request gets 404, which maps to Falha.
        Assert.Equal(UpdateResultado.Falha, await Player());
        Publicar("norvovik.app");
        PackageManager.Instalados["norvovik.app"] = 4;
        Assert.Equal(UpdateResultado.InstalacaoIniciada, await Player());
        var i = Context.Atividades.Last();
        Assert.Equal("application/vnd.android.package-archive", i.Type);
        Assert.Equal(_arquivos["/p.apk"], File.ReadAllBytes(new Uri(i.Data).AbsolutePath));
        PackageManager.Instalados["norvovik.app"] = 5;
        Assert.Equal(UpdateResultado.JaAtualizado, await Player());
        _http.Close();
        // With the listener closed the connection is refused, which maps to SemRede.
        Assert.Equal(UpdateResultado.SemRede, await Player());
    }

    [Fact]
    public void AbrirOAppAgendaOTrabalhoEIniciaOServico()
    {
        var trabalhos = WorkManager.GetInstance(Context.App);
        Publicar("norvovik.app");
        Publicar("norvovik.setup");
        // Opening the app is expected to start two installers, one per published package, since
        // the constructor left neither installed.
        var n = Context.Atividades.Count + 2;
        new MainActivity().Abrir();
        var r = trabalhos[UpdateScheduler.WorkName];
        Assert.Equal((typeof(UpdateWorker), 24.0, NetworkType.Connected, 10.0), (r.WorkerClass, r.Interval.TotalHours, r.Constraints.RequiredNetworkType, r.Backoff.TotalSeconds));
        // A second scheduling must leave the same request in place, as Keep does.
        UpdateScheduler.Agendar(Context.App);
        Assert.Same(r, trabalhos[UpdateScheduler.WorkName]);

        var s = Context.Servicos[typeof(UpdateForegroundService)];
        Assert.Equal(("NorvoVik", ForegroundService.TypeDataSync), (s.Notificacao.Title, s.TipoForeground));
        Assert.True(SpinWait.SpinUntil(() => Context.Atividades.Count == n, 5000));
        // On SDK O a second start is expected to leave no foreground type and to start no further
        // installer, so the count stays n.
        Build.VERSION.SdkInt = BuildVersionCodes.O;
        Assert.Equal(StartCommandResult.Sticky, s.OnStartCommand(null, 0, 2));
        Assert.Equal(ForegroundService.None, s.TipoForeground);
        Thread.Sleep(300);
        Assert.Equal(n, Context.Atividades.Count);
        s.OnDestroy();

        Assert.Equal("Success", r.Executar(Context.App).Estado);
        // With the server gone the worker's check fails and DoWork asks for a retry.
        _http.Close();
        Assert.Equal("Retry", r.Executar(Context.App).Estado);
    }
}
