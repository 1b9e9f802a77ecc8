// Stand-in for the LuaFramework scripting library: the game only imports its namespace.
namespace LuaFramework { }
