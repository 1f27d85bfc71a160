/*
 * Holds the Portuguese error message texts as constants for this namespace.
 */
namespace AccessTrackControlManager
{
    internal class ErrorsTray
    {
        public const string Error_GetControl = "Não é possível controlar o terminal!";
        public const string Error_FreeDevice = "Erro ao libertar terminal";
    }
}
