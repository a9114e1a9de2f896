public delegate void ServiceConnectedCallback();
