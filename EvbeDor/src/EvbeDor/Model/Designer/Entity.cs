/*
 * Base entity with a string identifier that rejects blank ids.
 */
namespace EvbeDor.Model.Designer {
    using System;

    public class Entity {
        /// <summary>
        /// The initializer runs before either constructor body, so it yields a 32-hex-digit GUID
        /// that the id-taking constructor then overwrites.
        /// </summary>
        public string Id { get; internal set; } = Guid.NewGuid().ToString("N");

        public Entity(string id) {
            if (string.IsNullOrWhiteSpace(id)) {
                throw new ArgumentException("id is blank");
            }
            Id = id;
        }

        public Entity(){
        }


        public string Description { get; set; }
    }
}
