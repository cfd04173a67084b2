/*
 * Mutable record whose value equality compares name, e-mail and time stamp together.
 */
using System;

namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal record Signature
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public Signature()
        {
            // Captured at construction; callers may overwrite it afterwards.
            this.Timestamp = DateTimeOffset.UtcNow;
        }
    }
}
