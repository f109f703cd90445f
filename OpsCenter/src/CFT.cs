using System.Collections.Generic;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter
{
    /// <summary>
    /// One item that can be downloaded: a field's boundary (limites), one of its operations
    /// (operacao) or one of its guidance lines (curvas). tarefaFULL is the text the list shows.
    /// </summary>
    public class CFT
    {
        public string organizacao, cliente, fazenda, talhao;
        public string tarefaNome = "", tarefaTipo = "", tarefaFULL;
        public FieldOperation operacao;
        public List<Boundary> limites;
        public List<object> curvas;

        public CFT (string org, string client, string farm, string field)
        {
            organizacao = org;
            cliente = client;
            fazenda = farm;
            talhao = field;
            tarefaFULL = org + " / " + client + " / " + farm + " / " + field;
        }
    }
}
