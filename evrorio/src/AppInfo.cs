/*
 * Supplies application-wide facts: the directory that holds the program, the product info read
 * from the executing assembly, and the list of third-party libraries with their license texts. The
 * static constructor runs on first use of any member. It resolves Path first, then reads each
 * license file from the "[license]" subfolder of that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GalaSoft.MvvmLight;
using evrorio.corelib;

namespace evrorio
{
    public static class AppInfo
    {

        private static string _Path;

        public static string Path
        {
            get
            {
                // Computed once and cached, so later reads return the same string.
                if (_Path == null)
                {
                    // In the designer a fixed directory is used instead of the executing
                    // assembly's location.
                    if (ViewModelBase.IsInDesignModeStatic)
                    {
                        _Path = @"D:\program\my_product\evrorio\evrorio\";
                    }
                    else
                    {
                        _Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    }
                }
                return _Path;
            }
        }

        public static ProductInfo ProductInfo { get; }

        public static IReadOnlyCollection<Product3rdpartyInfo> Libraries { get; }

        static AppInfo()
        {
            // Every license file is read here. If one is missing or unreadable, the exception
            // escapes the static constructor, and later uses of the type fail with
            // TypeInitializationException.
            string licenseDirectory = System.IO.Path.Combine(Path, "[license]");

            ProductInfo = new ProductInfo(Assembly.GetExecutingAssembly());

            // Each entry pairs a library name, a version string, the license text and a project
            // link.
            Libraries = new List<Product3rdpartyInfo>(new[]
            {
                new Product3rdpartyInfo(
                    "AvalonDock",
                    "2.0.2000",
                    File.ReadAllText(System.IO.Path.Combine(licenseDirectory, "AvalonDock.txt")),
                    new Uri("https://avalondock.codeplex.com/")
                ),
                new Product3rdpartyInfo(
                    "MVVM Light Toolkit",
                    "5.2.0.0",
                    File.ReadAllText(System.IO.Path.Combine(licenseDirectory, "MVVM Light Toolkit.txt")),
                    new Uri("http://www.mvvmlight.net/")
                ),
                new Product3rdpartyInfo(
                    "protobuf-net",
                    "2.0.0.668",
                    File.ReadAllText(System.IO.Path.Combine(licenseDirectory, "protobuf-net.txt")),
                    new Uri("https://code.google.com/p/protobuf-net/")
                ),
                new Product3rdpartyInfo(
                    "System.Data.SQLite",
                    "1.0.98.1",
                    File.ReadAllText(System.IO.Path.Combine(licenseDirectory, "System.Data.SQLite.txt")),
                    new Uri("https://system.data.sqlite.org/index.html/doc/trunk/www/index.wiki")
                ),
                new Product3rdpartyInfo(
                    "MahApps.Metro",
                    "1.1.2.0",
                    File.ReadAllText(System.IO.Path.Combine(licenseDirectory, "MahApps.Metro.txt")),
                    new Uri("http://mahapps.com/")
                )
            });
        }

    }

}
