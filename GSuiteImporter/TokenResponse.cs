using System;
using Google.Apis.Admin.Directory.directory_v1;


namespace GSuiteImporter
{
    /// <summary>
    /// Plain data shape with token-style properties; IdToken is an int and Scope a DirectoryService.Scope.
    /// </summary>
    public class TokenResponse
    {
        public string AccessToken { get;set; }
        public int ExpiresInSeconds { get;set; }
        public int IdToken { get;set; }
        public DateTime Issued { get;set; }
        public DateTime IssuedUtc { get;set; }   
        public string RefreshToken { get;set; }
        public DirectoryService.Scope Scope { get;set; }
        public string TokenType { get;set; }
        
    }
}
