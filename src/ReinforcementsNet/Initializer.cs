using Multicad.Runtime;
using Multicad.AplicationServices;

namespace ReinforcementsNet
{
    /// <summary>
    /// Инициализатор метакласса команд
    /// </summary>
    public class Initializer : IExtensionApplication
    {
        /// <summary>
        /// Инициализация приложения. Данный метод вызывается автоматически 
        /// при первом обращении к любой команде
        /// </summary>
        public void Initialize()
        {
            // Resource strings follow the culture reported by the CAD host, so messages match its
            // interface language.
            ReinforcementsNet.Properties.Resources.Culture = McContext.GetCulture();
        }



        /// <summary>
        /// Завершение работы приложения. Данный метод вызывается автоматически
        /// при выгрузке приложения из памяти.
        /// </summary>
        public void Terminate()
        {
        }

    }
}
