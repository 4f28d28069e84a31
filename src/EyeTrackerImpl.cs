namespace Tobii.Research
{
}
