/*
 * Declares an empty internal class with no members or behavior.
 */
using System.Runtime.CompilerServices;

namespace TELTATRO.CRUD.Core;

internal class AboutMe
{
}
