using System;

namespace GeoCoordinatePortable
{

    /// <summary>Represents a geographical position</summary>
    public class GeoPosition<T>
    {
        /// <summary>Initializes a new instance of the <see cref="GeoPosition{T}"/> class.</summary>
        public GeoPosition() { }

        /// <summary>Initializes a new instance of the <see cref="GeoPosition{T}" /> class.</summary>
        /// <param name="timestamp">The timestamp of the position.</param>
        /// <param name="location">The location.</param>
        public GeoPosition(DateTimeOffset timestamp, T location)
        {
            // The parameterless constructor leaves Location as default(T) and Timestamp as
            // default(DateTimeOffset), so code reading a position should not assume either was
            // set.
            this.Timestamp = timestamp;
            this.Location = location;
        }

        /// <summary>Gets or sets the location.</summary>
        public T Location { get; set; }

        /// <summary>Gets or sets the timestamp.</summary>
        public DateTimeOffset Timestamp { get; set; }

    }
}
