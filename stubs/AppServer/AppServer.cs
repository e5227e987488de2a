// Stand-in for the back end's WCF application server, which can't be had here. It hosts
// IKPnPcidiWCF over net.tcp and computes each answer from what the client sent, so that
// KPnPcidi's jobs can run against it.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KPnPcidiBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Host of the stand-in, with the state that all its sessions share.
    /// </summary>
    public class Servidor : ServiceHost
    {
        public readonly int Inactividad;
        public readonly Dictionary<string, List<byte[]>> Proveedores = new Dictionary<string, List<byte[]>>();
        public readonly Dictionary<string, int> Salidas = new Dictionary<string, int>();
        public readonly DbConnection BaseDatos;

        private Servidor(int puerto, int inactividad) : base(typeof(Servicio))
        {
            Inactividad = inactividad;
            AddServiceEndpoint(typeof(IKPnPcidiWCF), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://localhost:{0}/IKPnPcidiWCF", puerto));
            // Mono's defaults allow only ten open sessions and sixteen calls, and an open session holds a call.
            Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000, MaxConcurrentInstances = 1000 });
            BaseDatos = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            BaseDatos.ConnectionString = "Data Source=:memory:";
            BaseDatos.Open();
        }

        /// <summary>
        /// Opens the stand-in on the port given; sessions idle longer than inactividad seconds are aborted.
        /// </summary>
        public static Servidor Iniciar(int puerto, int inactividad)
        {
            var servidor = new Servidor(puerto, inactividad);
            servidor.Open();
            return servidor;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8000;
            Iniciar(puerto, args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Servidor de aplicaciones (stand-in) en el puerto " + puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// One instance per session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKPnPcidiWCF
    {
        private string usuario, empresa;
        private DateTime ultimaLlamada = DateTime.Now;

        /// <summary>
        /// Prints the operation, aborts a session idle too long and refuses one that has not logged in.
        /// Returns the state that all sessions share; callers lock it while they use it.
        /// </summary>
        private Servidor Entrar(bool conLogin = true, [CallerMemberName] string operacion = null)
        {
            Console.WriteLine(operacion);
            var servidor = (Servidor)OperationContext.Current.Host;
            if ((DateTime.Now - ultimaLlamada).TotalSeconds > servidor.Inactividad)
            {
                OperationContext.Current.Channel.Abort();
                throw new FaultException("Sesión expirada");
            }
            ultimaLlamada = DateTime.Now;
            if (conLogin && usuario == null)
                throw new FaultException("Sesión no iniciada");
            return servidor;
        }

        private List<byte[]> Proveedor(Servidor servidor, string nombre)
        {
            List<byte[]> registros;
            if (!servidor.Proveedores.TryGetValue(nombre, out registros))
                throw new FaultException("Proveedor no existe: " + nombre);
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrar(false);
            pDataOUT = null;
            pStError = "Usuario o clave no válidos";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
                return 1;
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var servidor = Entrar();
            lock (servidor)
            {
                if (!servidor.Proveedores.ContainsKey(ProviderName))
                    servidor.Proveedores[ProviderName] = new List<byte[]>();
                servidor.Proveedores[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var servidor = Entrar();
            lock (servidor)
            {
                var registros = Proveedor(servidor, ProviderName).Take(Count < 0 ? int.MaxValue : Count).ToList();
                RecsOut = registros.Count;
                return registros.SelectMany(r => r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Entrar();
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            var servidor = Entrar();
            lock (servidor)
                return string.Join(",", servidor.Proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var servidor = Entrar();
            lock (servidor)
                return Proveedor(servidor, ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var servidor = Entrar();
            lock (servidor)
                return Proveedor(servidor, ProviderName).FindIndex(r => r.SequenceEqual((byte[])Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            var servidor = Entrar();
            if (CommandText != "DELETE")
                throw new FaultException("Comando no soportado: " + CommandText);
            lock (servidor)
            {
                var registros = Proveedor(servidor, ProviderName);
                Params = registros.Count;
                registros.Clear();
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrar();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrar();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrar();
            empresa = (string)pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrar();
            pDataOUT = pArrPrograma.Select(codigo => (object)string.Format("{0}/{1}.exe {2}", empresa, codigo, pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            var servidor = Entrar();
            lock (servidor)
            {
                int salidas;
                servidor.Salidas.TryGetValue(pStCodProg, out salidas);
                servidor.Salidas[pStCodProg] = salidas + 1;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            var servidor = Entrar();
            lock (servidor)
            {
                int salidas;
                servidor.Salidas.TryGetValue((string)pDataIN[0], out salidas);
                return salidas;
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var servidor = Entrar();
            var celdas = new List<object>();
            lock (servidor)
            {
                try
                {
                    using (var comando = servidor.BaseDatos.CreateCommand())
                    {
                        comando.CommandText = (string)pDataIN[0];
                        foreach (var valor in pDataIN.Skip(1))
                        {
                            var parametro = comando.CreateParameter();
                            parametro.Value = valor;
                            comando.Parameters.Add(parametro);
                        }
                        using (var lector = comando.ExecuteReader())
                            while (lector.Read())
                                for (int i = 0; i < lector.FieldCount; i++)
                                    celdas.Add(lector.IsDBNull(i) ? null : lector.GetValue(i));
                    }
                }
                catch (DbException ex)
                {
                    pDataOUT = new object[0];
                    pStError = ex.Message;
                    return 1;
                }
            }
            pDataOUT = celdas.ToArray();
            pStError = "";
            return 0;
        }
    }
}
