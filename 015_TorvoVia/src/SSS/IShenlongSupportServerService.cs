/*
 * Declares the contract for asking a support server what a given model offers in a given country
 * and language. It also declares an environment selector and a three-way result code.
 */
using System.IO;
using System.Threading.Tasks;

namespace TorvoVia.SSS
{
 public enum Config
 {
  /// <summary>
  /// 本番バージョン
  /// </summary>
  Prod,

  /// <summary>
  /// 開発用
  /// </summary>
  Dev,

  /// <summary>
  /// 検証用
  /// </summary>
  Qas
 }

 public interface IShenlongSupportServerService
 {
  Task<ServiceResult<ServiceCapabilityResponse>> GetServiceCapabilityResponseAsync(string modelName, string countryName, string lang);

  /// <summary>
  /// The compiler warns callers of obsolete members and points them to
  /// GetServiceCapabilityResponseAsync; GetZaldenoLoginUrl is the only single-value lookup still
  /// unmarked.
  /// </summary>
  [System.Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
  Task<ServiceResult<LinkToProgramRegistration>> GetPCLinkToProgramRegistration(string modelName, string countryName, string lang);
  Task<ServiceResult<string>> GetZaldenoLoginUrl(string modelName, string countryName, string lang);

  [System.Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
  Task<ServiceResult<string>> GetServiceUrl(string modelName, string countryName, string lang);
  [System.Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
  Task<ServiceResult<Stream>> GetServiceIcon(string modelName, string countryName, string lang);
 }

 /// <summary>
 /// Separates a server that answered but does not support the request from one that could not be
 /// reached.
 /// </summary>
 public enum ResultCode
 {
  Supported,
  NotSupported,
  ConnectionFailed
 }
}
