using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace KalkulatorWyborczy.Tests
{
    /// <summary>
    /// Uruchamia zbudowany KalkulatorWyborczy.exe pod mono tak jak użytkownik i odpowiada na jego
    /// okna plików przez xdotool.
    /// </summary>
    static class Aplikacja
    {
        const string OknoPliku = "search --maxdepth 1 --onlyvisible --name \"^(Open|Save As)$\"";

        public static string NowyKatalog()
        {
            string katalog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(katalog);
            return katalog;
        }

        /// <summary>
        /// Podaje wejście, odpowiada na kolejne okna plików podanymi ścieżkami i zwraca to, co
        /// program wypisał.
        /// </summary>
        public static string Uruchom(string wejscie, params string[] sciezkiDialogow)
        {
            var start = new ProcessStartInfo("mono", "KalkulatorWyborczy.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.EnvironmentVariables["LC_ALL"] = "C.UTF-8";
            using (var proces = Process.Start(start))
            {
                var wyjscie = proces.StandardOutput.ReadToEndAsync();
                // Odziedziczony błąd standardowy procesu testów potrafi zakończyć program przy
                // pierwszym oknie; zbierany tu, trafia do zwracanego wyjścia.
                var bledy = proces.StandardError.ReadToEndAsync();
                using (var pisarz = new StreamWriter(proces.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    pisarz.Write(wejscie);
                }
                var odpowiedzianeOkna = new List<string>();
                foreach (string sciezka in sciezkiDialogow)
                {
                    odpowiedzianeOkna.Add(OdpowiedzDialogowi(sciezka, odpowiedzianeOkna));
                }
                bool zakonczony = proces.WaitForExit(60000);
                if (!zakonczony)
                {
                    proces.Kill();
                }
                Assert.True(zakonczony, "Program nie zakończył się: " + wyjscie.Result);
                return wyjscie.Result + bledy.Result;
            }
        }

        /// <summary>
        /// Czeka na nowe okno "Open" albo "Save As", wpisuje w nie ścieżkę, zatwierdza Enterem i
        /// czeka, aż okno zniknie. Mono zdejmuje zamknięte okno z ekranu dopiero przy następnym
        /// oknie, więc te już obsłużone są pomijane; przycisk "Open" jest oknem głębiej.
        /// </summary>
        static string OdpowiedzDialogowi(string sciezka, List<string> odpowiedzianeOkna)
        {
            string okno = null;
            for (int i = 0; i < 600 && okno == null; i++)
            {
                okno = Xdotool(OknoPliku).Split('\n').FirstOrDefault(o => o != "" && !odpowiedzianeOkna.Contains(o));
                Thread.Sleep(100);
            }
            Xdotool("windowfocus --sync " + okno);
            Xdotool("key ctrl+a");
            Xdotool("type \"" + sciezka + "\"");
            Xdotool("key Return");
            for (int i = 0; i < 300 && Xdotool(OknoPliku).Split('\n').Contains(okno); i++)
            {
                Thread.Sleep(100);
            }
            return okno;
        }

        static string Xdotool(string argumenty)
        {
            var start = new ProcessStartInfo("xdotool", argumenty) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var proces = Process.Start(start))
            {
                var wynik = proces.StandardOutput.ReadToEndAsync();
                if (!proces.WaitForExit(30000))
                {
                    proces.Kill();
                }
                return wynik.Result.Trim();
            }
        }
    }
}
