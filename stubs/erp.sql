-- Stand-in for the rest of the ERP database that the fixed-assets library reads: the schemas public,
-- planilla and contabilidad, with only the tables and columns the library uses and a small seed.

CREATE SCHEMA IF NOT EXISTS planilla;
CREATE SCHEMA IF NOT EXISTS contabilidad;

CREATE TABLE public.ciudades (
    codigociudad text PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE public.localidades (
    sucursal text PRIMARY KEY,
    descripcion text NOT NULL,
    pais text NOT NULL,
    codigociudad text NOT NULL REFERENCES public.ciudades
);

CREATE TABLE public.proveedores (
    codigoproveedor text PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE public.monedas (
    codigomoneda integer PRIMARY KEY,
    descripcion text NOT NULL
);

CREATE TABLE public.b_banco (
    codigobanco integer PRIMARY KEY,
    bancodescripcion text NOT NULL
);

CREATE TABLE public.b_cuentasbancarias (
    codigobanco integer NOT NULL REFERENCES public.b_banco,
    numerocuenta text NOT NULL,
    PRIMARY KEY (codigobanco, numerocuenta)
);

CREATE TABLE public.b_cheques (
    codigobanco integer NOT NULL,
    numerocuenta text NOT NULL,
    numerodocumento text NOT NULL,
    fecha timestamp NOT NULL,
    beneficiario text NOT NULL,
    monto numeric NOT NULL,
    PRIMARY KEY (codigobanco, numerocuenta, numerodocumento)
);

CREATE TABLE planilla.empleados (
    codigoempleado text PRIMARY KEY,
    primernombre text NOT NULL,
    segundonombre text NOT NULL,
    primerapellido text NOT NULL,
    segundoapellido text NOT NULL,
    puesto text NOT NULL,
    sucursal text NOT NULL
);

-- tasa_cambio: the value of one unit of the currency in currency 1.
CREATE TABLE contabilidad.monedas (
    codigomoneda integer PRIMARY KEY,
    descripcion text NOT NULL,
    tasa_cambio numeric NOT NULL
);

CREATE TABLE contabilidad.departamentos (
    deptoid integer PRIMARY KEY,
    descripcion text NOT NULL
);

CREATE TABLE contabilidad.cuentas (
    codigocuenta text PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE contabilidad.partida (
    numeropartida serial PRIMARY KEY,
    concepto text NOT NULL,
    tipo_partida text NOT NULL,
    fecha timestamp NOT NULL,
    sucursal text
);

CREATE TABLE contabilidad.partidadetalle (
    transaccion serial PRIMARY KEY,
    numeropartida integer NOT NULL REFERENCES contabilidad.partida,
    codigocuenta text NOT NULL,
    sucursal text,
    depto integer
);

CREATE TABLE contabilidad.partidadetallesegunmoneda (
    transaccion integer NOT NULL REFERENCES contabilidad.partidadetalle,
    codigomoneda integer NOT NULL,
    debe numeric NOT NULL,
    haber numeric NOT NULL,
    PRIMARY KEY (transaccion, codigomoneda)
);

INSERT INTO public.ciudades VALUES ('01', 'Tegucigalpa');
INSERT INTO public.localidades VALUES ('001', 'Oficina central', 'Honduras', '01');
INSERT INTO public.proveedores VALUES ('P001', 'Distribuidora Central');
INSERT INTO public.monedas VALUES (1, 'Lempiras'), (2, 'Dolares');
INSERT INTO public.b_banco VALUES (1, 'Banco de Prueba');
INSERT INTO public.b_cuentasbancarias VALUES (1, '100-200-300');
INSERT INTO public.b_cheques VALUES (1, '100-200-300', '5001', '2026-01-10', 'Distribuidora Central', 1500.00);
INSERT INTO planilla.empleados VALUES
    ('E001', 'Ana', 'Maria', 'Lopez', 'Diaz', 'Contadora', '001'),
    ('E002', 'Juan', 'Carlos', 'Perez', 'Mejia', 'Gerente', '001');
INSERT INTO contabilidad.monedas VALUES (1, 'Lempiras', 1), (2, 'Dolares', 25);
INSERT INTO contabilidad.departamentos VALUES (1, 'Administracion'), (2, 'Contabilidad'), (3, 'Operaciones');
INSERT INTO contabilidad.cuentas VALUES
    ('1101', 'Mobiliario y equipo'),
    ('1201', 'Depreciacion acumulada'),
    ('5101', 'Gasto por depreciacion'),
    ('5201', 'Perdida en baja de activos');
