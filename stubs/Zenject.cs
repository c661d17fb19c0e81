// Stand-in for the Zenject package: its namespace, which the project names and calls nothing in.
namespace Zenject
{
}
