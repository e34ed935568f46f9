/*
 * Carries a column layout's title, sort setting and columns; ColumnLayoutDto extends it with
 * identity and permission flags.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutBaseDto
    {
        public string Title { get; set; }
        public string SortBy { get; set; }
        public IEnumerable<ColumnLayoutColumnDto> Columns { get; set; }
    }
}
