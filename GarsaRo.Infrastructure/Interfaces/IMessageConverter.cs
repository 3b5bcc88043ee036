/*
 * Declares the conversion of one text line into a list of WPF Inline elements.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace GarsaRo.Infrastructure.Interfaces
{
    public interface IMessageConverter
    {
        List<Inline> getInlines(string line);
    }
}
