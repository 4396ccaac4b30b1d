using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   UniWebView url message.
///
///   When a request is fired from webpage running in UniWebView with an uni-webview:// url scheme, the message could be received.
/// </summary>
public struct UniWebViewMessage {


  public UniWebViewMessage(string rawMessage) : this() {
    this.rawMessage = rawMessage;
    string[] parts = rawMessage.Split(new string[]{"://"}, StringSplitOptions.None);
    if (parts.Length >= 2) {
      scheme = parts[0];

      string rest = string.Empty;
      for (int i = 1; i < parts.Length; i++) {
        rest += parts[i];
      }
      string[] pathQuery = rest.Split('?');
      path = pathQuery[0].TrimEnd('/');
      args = new Dictionary<string, string>();
      if (pathQuery.Length > 1) {
        foreach (string p in pathQuery[1].Split('&')) {
          string[] arg = p.Split('=');
          // Pairs without '=' are skipped, a repeated key keeps its last value, and "k=a=b" stores
          // "a".
          if (arg.Length > 1) {
            args[arg[0]] = WWW.UnEscapeURL(arg[1]);
          }
        }
      }
    } else {
      // Without "://", scheme, path and args stay null.
      Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
    }
  }

  /// <summary>
  ///   The raw message received from web view.
  /// </summary>
  public string rawMessage { get; private set; }

  /// <summary>
  ///   The scheme of this message.
  ///
  ///   Should be `uniwebview`.
  /// </summary>
  public string scheme { get; private set; }
  
  /// <summary>
  ///   The path of this message.
  /// </summary>
  public string path { get; private set; }
  
  /// <summary>
  ///   The arguments in a dictionary of string and string.
  /// </summary>
  public Dictionary<string, string> args { get; private set; } // Readonly Dictionary

}
