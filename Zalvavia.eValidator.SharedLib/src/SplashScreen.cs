using System.Drawing;

namespace Zalvavia.eValidator.SharedLib;

/// <summary>
/// The start picture shown while the program loads: a borderless window on its own UI thread, so
/// it paints while the main thread builds the services; the main form closes it once it is shown.
/// </summary>
public class SplashScreen : Form
{
    private static SplashScreen _form;

    private SplashScreen(Image picture)
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = false;
        BackgroundImage = picture;
        ClientSize = picture?.Size ?? new Size(400, 240);
    }

    public static void ShowSplashScreen(Image picture)
    {
        if (_form != null)
        {
            return;
        }

        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            _form = new SplashScreen(picture);
            _form.Shown += (_, _) => ready.Set();
            Application.Run(_form);
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait(5000);
    }

    public static void CloseForm()
    {
        var form = _form;
        _form = null;
        if (form is { IsHandleCreated: true, IsDisposed: false })
        {
            form.Invoke(form.Close);
        }
    }
}
