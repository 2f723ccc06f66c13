/*
 * Runs one storage picked by name on the command line and shows its settings in a window. When a
 * file path is given as well, the file is saved once the form loads, and the URL or error message
 * is printed before the window closes.
 */
using CloudShot.Core.Interfaces;
using GoogleDriveImageStorage;
using ImgurImageStorage;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // First throws when no storage has that name, and args[0] throws when no argument is
        // given.
        ImageStorage storage = new ImageStorage[] { new GoogleDriveStorage(), new ImgurStorage() }.First(s => s.Name == args[0]);
        var form = new Form { Text = storage.Name, Controls = { storage.SettingsControl } };
        if (args.Length > 1)
            form.Load += async (sender, e) =>
            {
                // Only the file name is passed as the upload name; the bytes come from the full
                // path.
                var result = await storage.SaveImage(File.ReadAllBytes(args[1]), Path.GetFileName(args[1]));
                Console.WriteLine(result.Url ?? result.Message);
                form.Close();
            };
        Application.Run(form);
    }
}
