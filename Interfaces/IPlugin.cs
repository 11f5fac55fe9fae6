using System;

namespace Interfaces
{
    /// <summary>
    /// Interfata ce poate fi implementata in vederea utilizarii la host-area MarcoPolo
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Numele Plugin-ului ( ex: "Algoritm arbori binari" )
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Versiunea Plugin-ului ( ex: 1.0 )
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Autorul Plugin-ului
        /// </summary>
        string Author { get; }
        /// <summary>
        /// Tipul Plugin-ului ( ex: PluginType.Calculation, PluginType.Communication )
        /// </summary>
        PluginType Type { get; }
        /// <summary>
        /// Referinta catre host
        /// </summary>
        IHost Host { set; }
        /// <summary>
        /// Metoda ce are rolul de a initializa partea de GUI a Plugin-ului
        /// A se apela numai in cazul in care TabControlul unde se adauga controalele "ActiveTabControl" == "this"
        /// (ex: prin crearea de instante ale unor UserControale, si adaugarea acestora la Controls)
        /// </summary>
        void SelectPlugin();
        /// <summary>
        /// Metoda ce are rolul de "a ucide" partea de GUI a plugin-ului in vederea eliberarii resurselor (GDI handles .. etc)
        /// A se apela numai in cazul in care TabControlul unde se adauga controalele "ActiveTabControl" == "this"
        /// (ex: prin dealocarea instantelor UserControalelor, si stergerea controalelor de la Controls)
        /// </summary>
        void DeselectPlugin();
        /// <summary>
        /// Metoda ce are rolul de a porni Plugin-ul ( chemarea metodei se face doar prima data, o restartare sau o pauza nu vor cere reapelarea ei )
        /// </summary>
        void StartPlugin();
        /// <summary>
        /// Metoda ce ce are rolul de a opri Plugin-ul
        /// </summary>
        void StopPlugin();
        /// <summary>
        /// Metoda ce are rolul de a implementa actiunile Plugin-ului
        /// </summary>
        /// <param name="args">obiect ce poate fi de orice tip (ex: System.Int32, Interfaces.Stack, etc.)</param>
        /// <returns>obiect ce poate fi de orice tip (ex: System.Int32, Interfaces.Queue, etc.)</returns>
        object[] PerformAction(object[] args);
    }

    /// <summary>
    /// Enumeratie ce contine doua tipuri de plugin-uri: de tip "algoritm" (Calculation) si de tip comunicare (Communication)
    /// </summary>
    public enum PluginType { Calculation, Communication };
}
