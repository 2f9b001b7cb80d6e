using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AutoDimension.UI
{
    /// <summary>
    /// Aplica o ícone do produto nas janelas WPF do add-in. A imagem é um recurso
    /// embutido na própria DLL; falha de carregamento deixa a janela com o ícone
    /// padrão do WPF, sem quebrar o fluxo.
    /// </summary>
    internal static class IconeDaJanela
    {
        private static BitmapSource _icone;
        /// <summary>
        /// The flag is set before loading, so a failed load is tried only once; later windows keep
        /// the default WPF icon.
        /// </summary>
        private static bool _tentou;

        internal static void Aplicar(Window janela)
        {
            try
            {
                if (!_tentou)
                {
                    _tentou = true;
                    _icone = Carregar();
                }
                if (_icone != null)
                    janela.Icon = _icone;
            }
            catch (Exception)
            {
                // sem ícone a janela segue funcional
            }
        }

        private static BitmapSource Carregar()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // o nome do recurso leva o prefixo do assembly, por isso a busca é por sufixo e não exata
            string nome = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("icone-janela.png", StringComparison.OrdinalIgnoreCase));
            if (nome == null)
                return null;

            using (Stream stream = assembly.GetManifestResourceStream(nome))
            {
                if (stream == null)
                    return null;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                // OnLoad decodes the whole stream during EndInit, so the bitmap stays valid after
                // the using block disposes the stream.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                // A frozen bitmap can be shared by every window that receives it.
                bitmap.Freeze();
                return bitmap;
            }
        }
    }
}
