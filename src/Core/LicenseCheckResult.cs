namespace AutoDimension.Core;

/// <summary>
/// Resposta de uma verificação de licença: o estado, a mensagem a mostrar e, para um teste já
/// usado, o título e o botão da oferta de encerrar o teste.
/// </summary>
public class LicenseCheckResult
{
    public LicenseStatus Status { get; }
    public string Message { get; }
    public string Titulo { get; set; }
    public string BotaoAceitar { get; set; }

    public LicenseCheckResult(LicenseStatus status, string message)
    {
        Status = status;
        Message = message;
    }

    public bool IsGranted => Status == LicenseStatus.Granted || Status == LicenseStatus.GrantedOffline;
}
