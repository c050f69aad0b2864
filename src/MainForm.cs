/*
 * Builds the connector's only window and wires its services in the constructor: a disk store under
 * local application data, a pairing object, a print core and a local server, with the server
 * holding the same pairing instance the buttons use. A top-down panel shows instructions, the
 * generated code and status text. The generate button shows a fresh code from the pairing, and the
 * revoke button clears access while the labels explain the result. A tray icon restores the
 * window, minimizing hides it, and closing the form disposes the server and icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Ixdaria.Printing
{
    public sealed class MainForm : Form
    {
        private readonly Pairing pairing;
        private readonly LocalServer server;
        private readonly NotifyIcon tray;
        private readonly Label code = new Label { AutoSize = true, Text = "Clique em Gerar código para conectar o Caixa.", Font = new Font("Segoe UI", 15F, FontStyle.Bold) };
        private readonly Label status = new Label { AutoSize = true, MaximumSize = new Size(650, 0) };

        public MainForm()
        {
            Text = "Ixdaria · Conector de Impressão"; ClientSize = new Size(720,540); MinimumSize = new Size(700,540); Font = new Font("Segoe UI",10); BackColor = Color.FromArgb(244,247,248); AutoScaleMode = AutoScaleMode.Dpi;
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixdaria", "Impressao");
            // The disk gets two delegates that protect and unprotect bytes with Windows data
            // protection in CurrentUser scope and no extra entropy, so stored data can be read
            // back only under the same Windows user.
            var disk = new Disk(root, data => ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser), data => ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            pairing = new Pairing(disk);
            var core = new PrintCore(disk, WindowsPrinter.Check, WindowsPrinter.Spool);
            // The pairing and the print core share one disk, and the server gets the same pairing
            // object, so a code made or revoked from the buttons affects the running server
            // directly.
            server = new LocalServer(pairing, core, WindowsPrinter.List);
            var panel = new FlowLayoutPanel { Dock=DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents=false, AutoScroll=true, Padding=new Padding(25) };
            Controls.Add(panel);
            panel.Controls.Add(new Label { Text = "Impressora térmica · USB · 80 mm", AutoSize = true, Font = new Font("Segoe UI", 19F, FontStyle.Bold) });
            panel.Controls.Add(new Label { Text = "1. Instale o driver da impressora no Windows e configure bobina de 80 mm.\r\n2. Abra Caixa > Impressora no ERP e informe o código gerado aqui.\r\n3. Selecione a impressora no ERP e faça uma impressão de teste.", AutoSize=true, MaximumSize=new Size(650,0), Margin=new Padding(0,20,0,20) });
            var button = new Button { Text = "Gerar código de conexão", AutoSize = true };
            button.Click += (s,e)=> { code.Text = pairing.Generate(); status.Text = "Código válido por 5 minutos e uma conexão. Conectar novamente substitui o acesso anterior."; };
            panel.Controls.Add(button); panel.Controls.Add(code); panel.Controls.Add(status);
            var disconnect = new Button { Text="Revogar conexão com o ERP", AutoSize=true, Margin=new Padding(0,20,0,10) };
            disconnect.Click += (s,e)=> { pairing.Revoke(); code.Text="Acesso revogado."; status.Text="Gere outro código para conectar novamente. O histórico de envios foi preservado."; };
            panel.Controls.Add(disconnect);
            panel.Controls.Add(new Label { AutoSize=true, MaximumSize=new Size(650,0), Text="Mantenha este aplicativo aberto enquanto usar a impressão direta. Minimizar mantém a conexão ativa; fechar encerra a conexão.\r\n\r\nEnviado à fila do Windows não confirma saída do papel. Confira papel, cabo USB e fila antes de reimprimir. O corte é configurado no driver.\r\n\r\nPiloto 0.2.1: validação no Windows e na impressora da loja pendente. Não emite notas e não acessa o certificado A1." });
            tray = new NotifyIcon { Icon = SystemIcons.Application, Text="Ixdaria · Impressão", Visible=true };
            tray.DoubleClick += (s,e)=> { Show(); WindowState=FormWindowState.Normal; Activate(); };
            // Hiding instead of closing keeps the form and server alive; double-clicking the tray
            // icon brings the window back.
            Resize += (s,e) => { if (WindowState==FormWindowState.Minimized) Hide(); };
            // Disposal is tied to FormClosed, so closing the window ends the server.
            FormClosed += (s,e) => { server.Dispose(); tray.Dispose(); };
            // If Start throws, the tray icon is removed before the rethrow so no orphan icon stays
            // in the notification area; the exception then reaches the caller of the constructor.
            try { server.Start(); } catch { tray.Dispose(); throw; }
            status.Text = "Conector aberto neste computador. Configure a impressão pelo ERP.";
        }
    }
}
