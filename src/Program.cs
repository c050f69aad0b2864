/*
 * Runs the connector as a single instance: a named mutex in the session-local namespace lets only
 * the first process continue, and others show a notice and exit. The main form runs on an STA
 * thread, and any exception escaping it, including a failed server start during construction,
 * becomes an error dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Ixdaria.Printing
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            bool first;
            // The using block keeps the mutex owned until the message loop returns, so a second
            // launch fails while the form is open.
            using (var mutex = new Mutex(true, @"Local\IxdariaPrintConnector", out first))
            {
                if (!first) { MessageBox.Show("O Conector de Impressão já está aberto. Confira o ícone próximo ao relógio."); return; }
                Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
                try { Application.Run(new MainForm()); }
                catch (Exception) { MessageBox.Show("Não foi possível abrir o conector. Confira se outro programa utiliza a porta 17843 e preserve os registros em AppData\\Local\\Ixdaria\\Impressao. Nenhuma configuração de rede foi alterada.", "Ixdaria Impressão", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }
    }
}
