using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
//
// Program do walidacji pliku XML w stosunku do schemy XSD (XMLSchema)
//
// Parametry wywołania:
//        0 - nazwa pliku XML
//        1 - odnośnik do schemy XSD
//        2 - target namespace
//        3 - nazwa pliku wynikowego
//
// Program zwraca plik wynikowy o nazwie podanej jako parametr
// oraz tworzony jest plik log - jego nazwa to ta podana w parametrze
// ze zmienioną rozszerzeniem na .LOG
//
namespace xmlvalid
{
    class xmlvalid
    {
        // Deklaracja zmienncyh
        private static int ileArgs = 4;                               // Oczekiwana liczba parametrów wywołania
        private static int ileBledow = 0;                             // Liczba błędów walidacji
        private static int ileWarningow = 0;                          // Liczba warningów walidacji
        private static string nazwaPlikuWynik;                        // Nazwa pliku wynikowego
        private static string nazwaPlikuLog;                          // Nazwa pliku logu        
        private static string version = "2.0";                        // wersja programu

        //
        // Main
        // Metoda wywoływana
        //
        static void Main(string[] args)
        {
            string str;

            // Sprawdź czy prawidłowa liczba parametrów
            if(args.Length != ileArgs)
            {
                // With a wrong argument count, no files are created or deleted and the usage text
                // goes only to the console.
                str = "Błąd wywołania programu (" +version +") - niewłaściwa liczba argumentów (" 
                    + args.Length + "), oczekiwano (" + ileArgs + ")\n" +
                     "[0] - nazwa pliku XML\n[1] - odnośnik do schemy XSD\n[2] - target namespace\n[3] - nazwa pliku wynikowego\n";
                System.Console.WriteLine(str);
                return;
            }

            // Wyzeruj liczniki         
            ileBledow = 0;
            ileWarningow = 0;

            // Nazwa pliku wynikowego
            nazwaPlikuWynik = args[3];

            // Nazwa pliku logu
            nazwaPlikuLog = Path.ChangeExtension(nazwaPlikuWynik, ".log");
            // ChangeExtension leaves a name that already ends in ".log" unchanged, so the log
            // would overwrite the result file. For example, "wynik.log" gives a log named
            // "wynik.log.log".
            if (string.Equals(nazwaPlikuLog, nazwaPlikuWynik, StringComparison.OrdinalIgnoreCase))
            {
                nazwaPlikuLog = nazwaPlikuWynik + ".log";
            }

            try
            {
                // Both files are deleted and recreated empty because every later write appends.
                // Without this, output from an earlier run would be kept.
                FileInfo fileInfo = new FileInfo(nazwaPlikuWynik);

                // Przerób na plik .LOG do wpisywania logu
                FileInfo fileInfoLog = new FileInfo(nazwaPlikuLog);
 
                // Usuń stary plik
                if (fileInfo.Exists) fileInfo.Delete();

                // Usuń stary plik
                if (fileInfoLog.Exists) fileInfoLog.Delete();

                // Tworzy plik wyjściowy
                FileStream fs = fileInfo.Create();

                // Tworzy plik logu
                FileStream flog = fileInfoLog.Create();

                // Zamknij pliki
                fs.Close();
                flog.Close();

                // The log must exist before the first write here. AppendAllText opens and closes
                // the file on each call.
                ZapiszDoLogu("Plik XML      : " + args[0]);
                ZapiszDoLogu("Schema        : " + args[1]);
                ZapiszDoLogu("Namespace     : " + args[2]);
                ZapiszDoLogu("Plik wynikowy : " + args[3]);
                ZapiszDoLogu("");

                XmlReaderSettings settings = new XmlReaderSettings();
                // The schema is loaded at this point. If it cannot be read or compiled, the
                // exception goes to the catch block and is written to the result file.
                settings.Schemas.Add(args[2], args[1]);
                settings.ValidationType = ValidationType.Schema;
                // With a handler attached, schema errors and warnings become events instead of
                // exceptions, so reading continues past them.
                settings.ValidationEventHandler += new ValidationEventHandler(xmlSettingsValidationEventHandler);

                using XmlReader reader = XmlReader.Create(args[0], settings);

                /*
                 * Przechodź przez plik do końca dla walidacji -
                 * walidacja w  handlerze
                 */
                while (reader.Read()) ;

                // This summary is reached only when reading finishes. Malformed XML throws from
                // Read, skips the summary, and is not counted in ileBledow.
                if (ileBledow > 0)
                {
                    ZapiszDoLogu(" ");
                    ZapiszDoLogu("Podczas przetwarzania pliku wystąpiły błędy walidacji: " + ileBledow);
                }
                else
                {
                    ZapiszDoLogu("Plik przetworzono poprawnie");
                }

            }
            catch (Exception e)
            {
                // Zapisanie błędu do pliku
                System.IO.File.AppendAllText(nazwaPlikuWynik, "BŁĄD: " + e.Message + "\r\n");

                // Zapisz także do logu
                ZapiszDoLogu("Podczas przetwarzania pliku wystąpił błąd:");
                // The result file gets only the message line, while the log also gets a heading
                // line.
                ZapiszDoLogu(e.Message);
            }
                   
        }

        /**
         * Walidacja pliku XML w stosunku do schemy XSD
         */
        private static void xmlSettingsValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Sprawdź czy błąd jest Warningiem
            if (e.Severity == XmlSeverityType.Warning)
            {
                // Zapisz jako OSTRZEŻENIE
                ZapiszDoWynikowego(0, e.Message);

            }
            // Sprawdź czy błąd jest Errorem
            else if (e.Severity == XmlSeverityType.Error)
            {
                // The event gives only these two severities, so every event is written as either
                // an error or a warning.
                ZapiszDoWynikowego(1, e.Message);
            }

        }

        //
        // Zapis błędu do pliku
        //
        private static void ZapiszDoWynikowego(int blad, string str)
        {
            // Only 1 is treated as an error, and any other value is recorded as a warning. Each
            // entry goes to both the result file and the log with the same prefix.
            if (blad == 1)
            {
                ileBledow++;
                // do pliku
                System.IO.File.AppendAllText(nazwaPlikuWynik, "BŁĄD: " + str + "\r\n");
                // do logu
                System.IO.File.AppendAllText(nazwaPlikuLog, "BŁĄD: " + str + "\r\n");
            }
            else
            {
                ileWarningow++;
                // do pliku
                System.IO.File.AppendAllText(nazwaPlikuWynik, "OSTRZEŻENIE: " + str + "\r\n");
                // log
                System.IO.File.AppendAllText(nazwaPlikuLog, "OSTRZEŻENIE: " + str + "\r\n");
            }
        }

        // Zapis do logu
        private static void ZapiszDoLogu(string str)
        {
            // Zapis do logu
            System.IO.File.AppendAllText(nazwaPlikuLog, str + "\r\n");

        }
    }
}
