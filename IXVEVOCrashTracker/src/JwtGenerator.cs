using System;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace IXVEVO.CrashTracker
{
  
    /// <summary>
    /// Builds an HS256-signed bearer token whose signing key is the UTF-8 bytes of the given
    /// string. A new token is made per call, so each one carries its own 30-minute expiry.
    /// </summary>
    public static class JwtGenerator
    {
        // Method to generate and sign the JWT token
        public static string GenerateJwtToken(string key)
        {
            // Define the token parameters
            var header = new JwtHeader(new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256));

            // Define the Unix epoch starting time
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Define the expiration time (e.g., 30 minutes from now)
            var expirationTime = (int)(DateTime.UtcNow.AddMinutes(30) - epochStart).TotalSeconds;

            // Define all claims explicitly as JwtPayload
            var payload = new JwtPayload
            {
                { "sub", "gothamjwttoken" }, // Subject
                { "Name", "gotham" },        // Custom claim: Name
                { "email", "gotham@email.com" }, // Custom claim: Email
                { "exp", expirationTime },   // Expiration time
                { "iss", "Gotham" },         // Issuer
                { "aud", "Gotham" }          // Audience
            };

            // Create the JWT token

            var token = new JwtSecurityToken(header, payload);

            // Serialize the token to a string
            var tokenString = new JwtSecurityTokenHandler().WriteToken(token);

            // The result is the compact three-part header.payload.signature form used in the
            // Authorization header.
            return tokenString;
        }
    }
}
