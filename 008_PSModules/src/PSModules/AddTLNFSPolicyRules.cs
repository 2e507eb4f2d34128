namespace PSModules
{
}
