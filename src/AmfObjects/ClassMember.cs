using System.Reflection;

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents a member of an Action Message Format (AMF) class definition.
    /// </summary>
    internal class ClassMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClassMember"/> class. The members the
        /// reader sees are names in the stream, not CLR members, so only the name is kept.
        /// </summary>
        /// <param name="name">The member name.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <param name="memberType">The member type.</param>
        public ClassMember(string name, BindingFlags bindingFlags, MemberTypes memberType)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        /// <value>The member name.</value>
        public string Name { get; private set; }
    }
}
