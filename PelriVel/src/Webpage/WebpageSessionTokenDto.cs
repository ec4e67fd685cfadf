namespace PelriVel.Webpage
{
    using System;

    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed class WebpageSessionTokenDto: IEquatable<WebpageSessionTokenDto>
    {
        public string Token { get; }

        public AesConfig AesConfig { get; }

        public DateTimeOffset ExpirationTime { get; }

        public bool IsAuthorized { get; }

        public bool ShowMenu { get; }

        public WebpageSessionTokenDto(string token, AesConfig aesConfig, DateTimeOffset expirationTime, bool isAuthorized, bool showMenu)
        {
            this.Token = token;
            this.AesConfig = aesConfig;
            this.ExpirationTime = expirationTime;
            this.IsAuthorized = isAuthorized;
            this.ShowMenu = showMenu;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(WebpageSessionTokenDto left, WebpageSessionTokenDto right)
        {
           if (!Equals(left.Token, right.Token)) return false;
           if (!Equals(left.AesConfig, right.AesConfig)) return false;
           if (!Equals(left.ExpirationTime, right.ExpirationTime)) return false;
           if (left.IsAuthorized != right.IsAuthorized) return false;
           if (left.ShowMenu != right.ShowMenu) return false;
           return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(WebpageSessionTokenDto other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (WebpageSessionTokenDto)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = Token?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ (AesConfig?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ ExpirationTime.GetHashCode();
                hash = (hash * 397) ^ IsAuthorized.GetHashCode();
                hash = (hash * 397) ^ ShowMenu.GetHashCode();
                return hash;
            }
        }
    }
}
