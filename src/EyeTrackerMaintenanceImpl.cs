using System.Diagnostics.CodeAnalysis;
using Tobii.Research.TobiiProInterop;

namespace Tobii.Research
{
}
