// A stand-in for the vendor's ops backend: starts the in-memory server, e.g. `-- --urls http://127.0.0.1:5080`.
OpsServer.OpsServerApp.Build(args).Run();
