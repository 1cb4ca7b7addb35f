/*
 * Compares a package's installed version code with a JSON record on the update server and, when
 * the server's is higher, downloads the APK to the cache folder and opens the installer. Both
 * public methods run this flow for different packages, and every outcome, errors included, comes
 * back as an UpdateResultado.
 */
namespace norvovik.setup;

using System.Net.Http.Json;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;
using Sentry;

public static class UpdateChecker
{
    private static readonly HttpClient Http = new();

    // The update server's base address, set by the host.
    public static string Servidor = "";

    public static Task<UpdateResultado> VerificarEInstalarSetupAsync(Context ctx, IProgress<string>? progresso) =>
        VerificarAsync(ctx, ctx.PackageName!, progresso);

    public static Task<UpdateResultado> VerificarEInstalarAsync(Context ctx, IProgress<string>? progresso) =>
        VerificarAsync(ctx, "norvovik.app", progresso);

    private static async Task<UpdateResultado> VerificarAsync(Context ctx, string pacote, IProgress<string>? progresso)
    {
        try
        {
            progresso?.Report("Verificando " + pacote);
            var json = new Uri(new Uri(Servidor), pacote + ".json");
            // An error status such as 404 is not a connection error, so it ends as Falha.
            var versao = (await Http.GetFromJsonAsync<Versao>(json).ConfigureAwait(false))!;
            // Not installed counts as version 0.
            long instalada = 0;
            try { instalada = ctx.PackageManager!.GetPackageInfo(pacote, 0).LongVersionCode; }
            catch (PackageManager.NameNotFoundException) { }
            // Equal versions count as current: server 5 over installed 5 returns here, while
            // installed 4 goes on to download.
            if (versao.VersionCode <= instalada) return UpdateResultado.JaAtualizado;

            progresso?.Report("Baixando " + pacote);
            var arquivo = Path.Combine(ctx.CacheDir!.AbsolutePath, pacote + ".apk");
            File.WriteAllBytes(arquivo, await Http.GetByteArrayAsync(new Uri(json, versao.Url)).ConfigureAwait(false));
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(FileProvider.GetUriForFile(ctx, ctx.PackageName + ".fileprovider", new Java.IO.File(arquivo)),
                "application/vnd.android.package-archive");
            // NewTask lets a non-activity context start the installer, and the grant lets the
            // installer read the content URI.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            ctx.StartActivity(intent);
            return UpdateResultado.InstalacaoIniciada;
        }
        // Only a server that cannot be reached means no network.
        catch (HttpRequestException ex) when (ex.HttpRequestError is HttpRequestError.ConnectionError or HttpRequestError.NameResolutionError)
        {
            return UpdateResultado.SemRede;
        }
        catch (Exception ex)
        {
            // A failing report is swallowed so it cannot change the result.
            try { SentrySdk.CaptureException(ex); } catch { }
            return UpdateResultado.Falha;
        }
    }

    private record Versao(long VersionCode, string Url);
}
