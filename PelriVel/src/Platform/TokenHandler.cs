/*
 * Accepts a token only when it ordinally equals the one given at construction.
 */
namespace PelriVel.Platform
{
	public class TokenHandler : ITokenHandler
	{
		readonly string _token;
		public TokenHandler(string token)
		{
			_token = token;
		}

		public bool IsValid(string token)
		{
			return token == _token;
		}
	}
}
